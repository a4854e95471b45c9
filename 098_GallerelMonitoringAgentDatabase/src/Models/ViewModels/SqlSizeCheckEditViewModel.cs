using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;

using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// ViewModel for Edit SQL SizeCheck.
    /// </summary>
    public class SqlSizeCheckEditViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlSizeCheckEditViewModel"/> class.
        /// </summary>
        public SqlSizeCheckEditViewModel()
        {
            // An empty list is set so that the form can enumerate Applications without a null
            // check.
            this.Applications = new List<FormSelectValue>();
        }

        /// <summary>
        /// Gets or sets the database connection.
        /// </summary>
        /// <value>The database connection.</value>
        public DatabaseConnection DatabaseConnection { get; set; }

        /// <summary>
        /// Gets or sets the size check.
        /// </summary>
        /// <value>The size check.</value>
        public SqlServerSpecificSizeCheck SizeCheck { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>The applications.</value>
        public List<FormSelectValue> Applications { get; set; }

        /// <summary>
        /// Gets or sets the database size.
        /// </summary>
        /// <value>The size of the database.</value>
        public DatabaseSize DatabaseSize { get; set; }

        /// <summary>
        /// Gets or sets the size of the log.
        /// </summary>
        /// <value>The size of the log.</value>
        public DatabaseSize LogSize { get; set; }

    }
}
