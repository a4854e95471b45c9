/*
 * Edit view models for size checks: an Azure variant with evaluation type options and an
 * AzureDatabaseSize, and an on-premises variant holding both the data and log sizes.
 */
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.SQL.Models.ViewModels
{
    public class AzureSqlSizeCheckEditViewModel
    {
        /// <summary>
        /// Both option lists start empty so a view can enumerate them before they are filled.
        /// </summary>
        public AzureSqlSizeCheckEditViewModel()
        {
            Applications = new List<FormSelectValue>();
            SizeEvaluationTypes = new List<FormSelectValue>();
        }

        public string Description { get; set; }

        public DatabaseConnection DatabaseConnection { get; set; }

        public AzureSqlSizeCheck SizeCheck { get; set; }

        public List<FormSelectValue> Applications { get; set; }

        public List<FormSelectValue> SizeEvaluationTypes { get; set; }

        public AzureDatabaseSize DatabaseSize { get; set; }
    }

    public class SqlSizeCheckEditViewModel
    {
        public SqlSizeCheckEditViewModel()
        {
            // Only Applications is created; DatabaseSize and LogSize stay null until set.
            Applications = new List<FormSelectValue>();
        }

        public DatabaseConnection DatabaseConnection { get; set; }

        public SpecificSizeCheck SizeCheck { get; set; }

        public List<FormSelectValue> Applications { get; set; }

        /// <summary>
        /// Database size
        /// </summary>
        public DatabaseSize DatabaseSize { get; set; }
        /// <summary>
        /// LogSize reuses the DatabaseSize type for the log file's figures.
        /// </summary>
        public DatabaseSize LogSize { get; set; }
    }
}
