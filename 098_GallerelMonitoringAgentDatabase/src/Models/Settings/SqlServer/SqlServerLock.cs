using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerLock.
    /// </summary>
    public class SqlServerLock : Duration
    {
        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static SqlServerLock DefaultSettings()
        {
            // Lock checks start enabled, with the warning duration at 90 below the error duration
            // at 300.
            var sLock = new SqlServerLock
            {
                Enabled = true,
                DurationWarning = 90,
                DurationError = 300
            };

            return sLock;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SqlServerLock"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }
    }
}
