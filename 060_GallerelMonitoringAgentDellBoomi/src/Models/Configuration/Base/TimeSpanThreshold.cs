/*
 * Holds a pair of durations: a warning limit and an error limit.
 */
using System;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration.Base;

public class TimeSpanThreshold
{
    public TimeSpan WarningTimeSpan { get; set; }

    public TimeSpan ErrorTimeSpan { get; set; }
}
