using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    public class SqlServerBackup : SqlServerBackupBase
    {
        /// <summary>
        /// SpecificBackups starts empty, but it may be set to null, which IsValid allows.
        /// </summary>
        public SqlServerBackup()
        {
            SpecificBackups = [];
        }

        /// <summary>
        /// Gets or sets a value indicating whether the backup check is enabled.
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Token specific backups settings
        /// </summary>
        public List<SqlServerSpecificBackup> SpecificBackups { get; set; }

        /// <summary>
        /// Indicates that the item is valid
        /// </summary>
        /// <param name="errors">The errors.</param>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public override bool IsValid(List<Error> errors)
        {
            // A disabled backup check skips all validation, including its time spans and specific
            // backups.
            if (!Enabled)
            {
                return true; // Ok since it is not enabled.
            }

            // The base result is ignored because the final count below already includes any span
            // errors.
            _ = base.IsValid(errors);

            if (SpecificBackups != null)
            {
                foreach (var backup in SpecificBackups)
                {
                    if (backup != null)
                    {
                        // The first specific backup that reports invalid stops the loop, so later
                        // ones are not checked.
                        var isValid = backup.IsValid(errors);
                        if (!isValid)
                        {
                            return false;
                        }
                    }
                }
            }

            // Earlier errors in the shared list, even from other settings, make this false.
            return errors.Count == 0;
        }

        /// <summary>
        /// Default Settings for the SQL Server backup check
        /// </summary>
        /// <returns>Instance of SqlServerBackup defaults</returns>
        internal static SqlServerBackup DefaultSettings()
        {
            // Warning after 1 day 10 minutes and error after 2 days 10 minutes, in
            // days.hours:minutes:seconds form.
            return new SqlServerBackup
            {
                Enabled = true,
                Description = string.Empty,
                WarningTimeSpan = "1.00:10:00",
                ErrorTimeSpan = "2.00:10:00",
                SpecificBackups = []
            };
        }
    }
}
