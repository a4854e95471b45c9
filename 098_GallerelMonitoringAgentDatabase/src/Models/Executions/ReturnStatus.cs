/*
 * Base for execution result types, tying each to a settings type constrained to SettingsEvaluation
 * and holding settings and statement text visible only inside this assembly.
 */
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.Database.Models.Executions
{
    public abstract class ReturnStatus<T>
        where T : SettingsEvaluation
    {
        #region Private Methods

        internal T SettingsEvaluation { get; set; }

        /// <summary>
        /// Statement to execute
        /// </summary>
        internal string statement { get; set; }
        #endregion
    }
}
