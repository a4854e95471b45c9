using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;

using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// ViewModel for Edit SQL Backup.
    /// </summary>
    public class SqlBackupEditViewmodel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlBackupEditViewmodel"/> class.
        /// </summary>
        public SqlBackupEditViewmodel()
        {
            // An empty list is set so that the form can enumerate Applications without a null
            // check.
            this.Applications = new List<FormSelectValue>();
            // New instances default to create mode; the caller must clear IsNew when it edits an
            // existing backup.
            this.IsNew = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is new.
        /// </summary>
        /// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
        public bool IsNew { get; set; }

        /// <summary>
        /// Gets or sets the SQL backup.
        /// </summary>
        /// <value>The SQL backup.</value>
        public SqlServerSpecificBackup Backup { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>The applications.</value>
        public List<FormSelectValue> Applications { get; set; }

        /// <summary>
        /// Gets or sets the last backup taken.
        /// </summary>
        /// <value>The last backup taken.</value>
        public string LastBackupTaken { get; set; }

        /// <summary>
        /// Gets or sets the database connection.
        /// </summary>
        /// <value>The database connection.</value>
        public DatabaseConnection DatabaseConnection { get; set; }

    }
}
