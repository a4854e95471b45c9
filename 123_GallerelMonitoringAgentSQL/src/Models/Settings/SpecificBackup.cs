namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    /// <summary>
    /// Specific backup settings.
    /// </summary>
    public class SpecificBackup : TimeDuration
    {
        /// <summary>
        /// Gets or sets the application identifier for errors generated in this context
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        ///Gets or sets the database name 
        /// </summary>
        public string DatabaseName { get; set; }
    }
}
