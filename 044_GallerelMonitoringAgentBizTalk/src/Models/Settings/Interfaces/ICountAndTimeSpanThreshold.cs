/*
 * Adds warning and error durations to the warning and error count thresholds it inherits.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings.Interfaces
{
    public interface ICountAndTimeSpanThreshold : ICountThreshold, IWarningCountThreshold
    {
        TimeSpan WarningTimeSpan { get; set; }
        TimeSpan ErrorTimeSpan { get; set; }
    }
}
