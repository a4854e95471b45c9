/*
 * Adds warning and error time spans to the thresholds in Limit; both notification rules and quota
 * limits build on it.
 */
using System;

namespace Gallerel.MonitoringAgent.DataPower.Models.Settings
{
    public class TimeLimit : Limit
    {
        public TimeSpan WarningTimeSpan { get; set; }
        public TimeSpan ErrorTimeSpan { get; set; }
    }
}
