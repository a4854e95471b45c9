/*
 * Carries state for running a sequence of SQL scripts against one connection, together with the
 * last command and its output.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Models.Settings;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class SqlScriptModel
    {
        /// <summary>
        /// The constructor sets nothing, so SqlScripts stays null until assigned, and SelectedStep
        /// starts at 0 with no check against the list.
        /// </summary>
        public SqlScriptModel()
        {

        }
        public string LastOutput { get; set; }
        public DatabaseConnection DatabaseConnection { get; set; }

        public List<SqlScript> SqlScripts { get; set; }

        public int SelectedStep { get; set; }

        public string ApplicationName { get; set; }

        public string ResourceName { get; set; }

        public string LastCommand { get; set; }
    }
}
