using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerSizeCheck.
    /// </summary>
    public class SqlServerSizeCheck : SizeBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlServerSizeCheck"/> class.
        /// </summary>
        public SqlServerSizeCheck()
        {
            // A new instance has an empty list, not null, so the comparers can call All on it.
            this.SpecificSizeChecks = new List<SqlServerSpecificSizeCheck>();
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="SqlServerSizeCheck"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the specific size checks.
        /// </summary>
        /// <value>The specific size checks.</value>
        public List<SqlServerSpecificSizeCheck> SpecificSizeChecks { get; set; }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static SqlServerSizeCheck DefaultSettings()
        {
            // Database files warn at 2000 MB and error at 4000 MB. Transaction logs use half those
            // values, 1000 MB and 2000 MB. There are no per-database overrides by default.
            var sizeCheck = new SqlServerSizeCheck
            {
                Enabled = true,
                WarningSizeMB = 2000,
                ErrorSizeMB = 4000,
                TransactionLogWarningSizeMB = 1000,
                TransactionLogErrorSizeMB = 2000,
                SpecificSizeChecks = new List<SqlServerSpecificSizeCheck>()
            };

            return sizeCheck;
        }
    }
}
