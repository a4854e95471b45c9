/*
 * Settings that say which parts of a workflow run get logged. LogSettings adds agent-level fields
 * on top of LogSettingsBase and holds a second LogSettingsBase in FailedRun, so successful and
 * failed runs are configured with the same shape.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings
{
    public class LogSettings : LogSettingsBase
    {
        public bool Enabled { get; set; }

        public int LogAgentId { get; set; }

        public string LogAPI { get; set; } = string.Empty;

        /// <summary>
        /// FailedRun starts as a fresh LogSettingsBase, so failed runs carry their own trigger,
        /// action and cap values with the same defaults.
        /// </summary>
        public LogSettingsBase FailedRun { get; set; } = new LogSettingsBase();

        /// <summary>
        /// The subscription's logging exclude filters; a resource group's own list overrides them.
        /// </summary>
        public List<LoggingExcludeFilter> LoggingExcludeFilters { get; set; } = [];
    }

    public class LogSettingsBase
    {
        public bool LogIsEnabled { get; set; }

        public TriggerSettings TriggerSetting { get; set; } = new TriggerSettings();

        public List<ActionFilterSetting> ActionsSettings { get; set; } = new List<ActionFilterSetting>();

        public bool Repetitions1stLevel { get; set; } = true;

        public int MaxActionsLogEvents { get; set; } = 1000;

        public int MaxRepetitionsLogEvents { get; set; } = 1000;
    }
}
