namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Only holds whether the agent check runs; it has no validation.
    /// </summary>
    public class SqlServerAgent
    {
        /// <summary>
        /// Default Configuration
        /// </summary>
        /// <returns>Instance of SqlServerAgent defaults</returns>
        internal static SqlServerAgent DefaultSettings()
        {
            // The agent check is on by default.
            return new SqlServerAgent
            {
                Enabled = true
            };
        }

        /// <summary>
        /// Gets or sets a value indicating whether the SQL Server Agent check is enabled.
        /// </summary>
        public bool Enabled { get; set; }
    }
}
