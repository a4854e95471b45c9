/*
 * Backs the job create/edit form with the connection, the job and the application options.
 */
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.SQL.Models.ViewModels
{
    /// <summary>
    /// View model for create/edit of job
    /// </summary>
    public class SqlJobEditViewModel
    {
        public SqlJobEditViewModel()
        {
            Applications = new List<FormSelectValue>();
        }

        public DatabaseConnection DatabaseConnection { get; set; }

        public SpecificJob Job { get; set; }

        public List<FormSelectValue> Applications { get; set; }

        /// <summary>
        /// Reads Job.ExpectedState, so Job must be set before a view reads this; gives "checked" or
        /// an empty string.
        /// </summary>
        public string ExpectedStateAttributes { get { return Job.ExpectedState ? "checked" : ""; } }
    }
}
