using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer
{
    /// <summary>
    /// Class SqlServerSpecificBackup.
    /// </summary>
    public class SqlServerSpecificBackup : SqlServerBackupBase
    {
        /// <summary>
        /// Gets or sets the name of the database.
        /// </summary>
        /// <value>The name of the database.</value>
        public string DatabaseName { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>s the valid.</summary>
        /// <param name="errors">The list with invalid data errors., used to validate input data related to this class.</param>
        /// <param name="applications">The applications.</param>
        /// <param name="connection">The connection.</param>
        /// <returns><c>true</c> if valid, <c>false</c> otherwise.</returns>
        public bool IsValid(List<Error> errors, List<Application> applications, SqlServerSettings connection)
        {
            // Runs the base-class validation, which reports through the shared errors list.
            this.IsValid(errors);

            // Any entry in errors makes the result false, including entries added before this
            // call.
            return errors.Count == 0;
        }

        /// <summary>
        /// Defaults the settings.
        /// </summary>
        /// <returns>Default values for settings.</returns>
        internal static SqlServerSpecificBackup DefaultSettings()
        {
            // Warning after 2 days and error after 4 days ("d.hh:mm:ss"). DatabaseName stays null.
            var backup = new SqlServerSpecificBackup
            {
                Description = "",
                ErrorTimeSpan = "4.00:00:00",
                WarningTimeSpan = "2.00:00:00"
            };

            return backup;
        }
    }
}
