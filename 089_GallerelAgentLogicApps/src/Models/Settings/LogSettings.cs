/*
 * Logging options for a subscription: an on/off switch, the LogAPI target, an agent id and an
 * optional start date.
 */
using System;

namespace Gallerel.Agent.LogicApps.Models.Settings
{
    public class LogSettings
    {
        public bool Enabled { get; set; }
        public string LogAPI { get; set; }
        public int LogAgentId { get; set; }

        public Nullable<DateTime> LogStartDate { get; set; }

        public LogSettings()
        {
        }
    }
}
