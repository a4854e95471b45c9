/*
 * Backs starting a job at a chosen step, with the job, its steps and the selected step number.
 */
using Gallerel.MonitoringAgent.SQL.Helpers;
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.SQL.Models.ViewModels
{
    /// <summary>
    /// View model for SqlStartJobAtstep
    /// </summary>
    public class SqlStartJobAtstepViewModel
    {
        /// <summary>
        /// The constructor sets nothing, so Steps and Applications stay null until they are
        /// assigned.
        /// </summary>
        public SqlStartJobAtstepViewModel()
        {
        }

        public DatabaseConnection DatabaseConnection { get; set; }

        public SpecificJob job { get; set; }

        public List<Step> Steps { get; set; }

        public int SelectedStep { get; set; }

        public List<FormSelectValue> Applications { get; set; }
    }
}
