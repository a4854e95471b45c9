using Gallerel.MonitoringAgent.SQL.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.SQL.Models.ViewModels
{
    /// <summary>
    /// View model for create/edit of backup
    /// </summary>
    public class SqlBackupEditViewmodel
    {
        /// <summary>
        /// A new view model defaults to create mode, so set IsNew to false when editing an existing
        /// backup. Applications starts empty, while Backup and DatabaseConnection stay null until
        /// set.
        /// </summary>
        public SqlBackupEditViewmodel()
        {
            Applications = new List<FormSelectValue>();
            IsNew = true;
        }

        /// <summary>
        /// Flag indicating new object or not
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Backup
        /// </summary>
        public SpecificBackup Backup { get; set; }

        /// <summary>
        /// Collection of Applications
        /// </summary>
        public List<FormSelectValue> Applications { get; set; }

        /// <summary>
        /// Get Last backup taken
        /// </summary>
        public string LastBackupTaken { get; set; }

        public DatabaseConnection DatabaseConnection { get; set; }
    }
}
