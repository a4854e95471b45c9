namespace Gallerel.MonitoringAgent.SQL.Models.Settings
{
    using Gallerel.MonitoringAgent.SQL.Models.Settings.Interfaces;

    /// <summary>
    /// SQL Database Connection
    /// </summary>
    public class Connection : ConnectionBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Connection"/> class.
        /// </summary>
        public Connection()
        {
        }

        /// <summary>
        /// Gets or sets Job
        /// Use global scheduled job agent settings
        /// </summary>
        public Job Job { get; set; }

        /// <summary>
        /// Gets or sets Backup configuration
        /// Use global scheduled backup agent settings
        /// </summary>
        public Backup Backup { get; set; }

        /// <summary>
        /// Gets or sets SSIS configuration
        /// Use global SSIS agent settings
        /// </summary>
        public SSIS SSIS { get; set; }

        /// <summary>
        /// Gets or sets SizeCheck
        /// </summary>
        public SizeCheck SizeCheck { get; set; }
    }
}
