/*
 * Extends Limit with warning and error thresholds expressed as TimeSpan durations.
 */
using System;

namespace Gallerel.Agent.IBM.Models.Settings;

public class TimeLimit : Limit
{
    public TimeSpan WarningTimeSpan { get; set; }
    public TimeSpan ErrorTimeSpan { get; set; }
}
