/*
 * Carries a database connection, one SQL Server job and application choices to a job edit form;
 * Applications starts as an empty list.
 */
namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    using System.Collections.Generic;

    public class SqlJobEditViewModel : ConnectionBaseViewModel
    {
        public SqlJobEditViewModel()
        {
            this.Applications = new List<FormSelectValue>();
        }

        public DatabaseConnection DatabaseConnection { get; set; }
        public Settings.SqlServer.SqlServerSpecificJob Job { get; set; }

        public List<FormSelectValue> Applications { get; set; }

        /// <summary>
        /// Throws if Job is null; otherwise gives "checked" when ExpectedState is true, for use as
        /// a checkbox attribute.
        /// </summary>
        public string ExpectedStateAttributes 
        {
            get => this.Job.ExpectedState
                ? "checked"
                : "";
        }
    }
}
