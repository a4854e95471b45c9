/*
 * Carries what an edit form for an Azure SQL size check needs: the check, its connection, the
 * current size and the choices for two select lists.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Models.Settings;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class AzureSqlSizeCheckEditViewModel
    {
        /// <summary>
        /// Both select lists start empty so a view can walk them at once; the other references stay
        /// null until assigned.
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
}
