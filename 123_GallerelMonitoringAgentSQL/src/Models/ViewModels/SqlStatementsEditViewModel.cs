/*
 * Backs the SQL statement edit form, with the statement plus application and command type options.
 */
using Gallerel.MonitoringAgent.SQL.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.SQL.Models.ViewModels
{
    public class SqlStatementsEditViewModel
    {
        public DatabaseConnection DatabaseConnection { get; set; }

        /// <summary>
        /// Both option lists start empty; DatabaseConnection and Statement stay null.
        /// </summary>
        public SqlStatementsEditViewModel()
        {
            Applications = new List<FormSelectValue>();
            CommandType = new List<FormSelectValue>();
        }

        public SqlStatement Statement { get; set; }

        public List<FormSelectValue> Applications { get; set; }

        public List<FormSelectValue> CommandType { get; set; }
    }
}
