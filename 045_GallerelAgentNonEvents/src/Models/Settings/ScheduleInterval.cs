/*
 * A run schedule: Interval is a d.hh:mm:ss string, and Type, DaysOfWeek, Start and End bound the
 * times it applies to.
 */
using System;

using static System.DayOfWeek;

namespace Gallerel.Agent.NonEvents.Models.Settings;

/// <summary>
/// Defining a schedule interval
/// </summary>
public class ScheduleInterval
{
    /// <summary>
    /// Interval between runs, defaults to 0.00:05:00 (5 minutes).
    /// </summary>
    public string Interval { get; set; } = @"0.00:05:00";

    // Custom name to be displayed on StartPage and Config Page
    public string? DisplayName { get; set; }

    public ScheduleType Type { get; set; }

    public DaysOfWeek DaysOfWeek { get; set; }

    public DayTime Start { get; set; }

    public DayTime End { get; set; }

    /// <summary>
    /// Covers the whole week as one range, from Monday 00:00:00 to Sunday 23:59:59, with an empty
    /// DaysOfWeek, while Interval keeps its five minute default.
    /// </summary>
    internal static ScheduleInterval DefaultSettings()
    {
        return new ScheduleInterval
        {
            Type = ScheduleType.SingleRange,
            Start = new DayTime { DayOfWeek = Monday, Time = "00:00:00" },
            End = new DayTime { DayOfWeek = Sunday, Time = "23:59:59" },
            DaysOfWeek = new()
        };
    }
}
