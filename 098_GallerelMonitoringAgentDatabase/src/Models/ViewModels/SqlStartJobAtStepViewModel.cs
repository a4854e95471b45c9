using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;

using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    /// <summary>
    /// ViewModel for Start SQLJob at Step.
    /// </summary>
    public class SqlStartJobAtStepViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SqlStartJobAtStepViewModel"/> class.
        /// </summary>
        public SqlStartJobAtStepViewModel()
        {

        }

        /// <summary>
        /// Gets or sets the database connection.
        /// </summary>
        /// <value>The database connection.</value>
        public DatabaseConnection DatabaseConnection { get; set; }

        /// <summary>
        /// Gets or sets the job.
        /// </summary>
        /// <value>The job.</value>
        public SqlServerSpecificJob job { get; set; }

        /// <summary>
        /// Gets or sets the steps.
        /// </summary>
        /// <value>The steps.</value>
        public dynamic Steps { get; set; }

        /// <summary>
        /// Gets or sets the selected step.
        /// </summary>
        /// <value>The selected step.</value>
        public int SelectedStep { get; set; }

        /// <summary>
        /// Gets or sets the applications.
        /// </summary>
        /// <value>The applications.</value>
        public List<FormSelectValue> Applications { get; set; }
    }
}
