using Gallerel.Agent.Core.Abstractions;

namespace Gallerel.Service.LoggingServiceCore.Models.Settings
{
    /// <summary>
    /// Represents settings for the Gallerel.Service.LoggingServiceCore
    /// </summary>
    public class SettingsModel : SettingsModelBase
    {
        /// <summary>
        /// Gets or sets the database name used for Gallerel configuration.
        /// </summary>
        public string GallerelConfigDatabase { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the interval for running the database job.
        /// </summary>
        public int CreateDatabaseInterval { get; set; } = 60;

        /// <summary>
        /// Gets or sets the path to the Dacpac file that's applied when the database is initially created.
        /// </summary>
        public string DacpacPath { get; set; } = string.Empty;
    }
}
