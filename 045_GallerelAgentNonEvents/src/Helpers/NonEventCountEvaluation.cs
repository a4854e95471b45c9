/*
 * Turns a window count and its MinMax thresholds into a NonEventMonitoringUnionType, and later
 * turns such a record back into a status and log text. BuildCountResult stores a missing MinMax as
 * -1 on both bounds, and EvaluateCount reads that as a disabled bound. NoWindowLogText supplies
 * the text for records where no window could be evaluated. EvaluateCount checks the upper error
 * bound, the lower error bound, the upper warning bound and the lower warning bound, in that
 * order, and returns at the first hit, so an error always outranks a warning.
 */
using System;

using Gallerel.Agent.NonEvents.DataPipelines.NonEvent.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.NonEvents.Helpers;

/// <summary>Shared non-event count evaluation and log text.</summary>
internal static class NonEventCountEvaluation
{
    /// <summary>Builds the common <see cref="NonEventMonitoringUnionType"/> for a successful count result.</summary>
    public static NonEventMonitoringUnionType BuildCountResult(
        string application, string name, string description, string applicationDescription,
        int categoryId, Guid configurationId, long count,
        MinMax? warning, MinMax? error, DateTimeOffset windowEndUtc, DateTimeOffset cycleUtc)
    {
        // WindowEndUtc and CycleUtc are both kept because EvaluateCount compares them to decide
        // whether the lower bounds may be checked yet.
        return new NonEventMonitoringUnionType()
        {
            Application = application,
            Name = name,
            ConfigurationId = configurationId,
            Description = description,
            ApplicationDescription = applicationDescription,
            CategoryId = categoryId,
            Count = count,
            WarningMin = warning?.Min ?? -1,
            WarningMax = warning?.Max ?? -1,
            ErrorMin = error?.Min ?? -1,
            ErrorMax = error?.Max ?? -1,
            WarningLogText = warning?.LogText,
            ErrorLogText = error?.LogText,
            WindowEndUtc = windowEndUtc,
            CycleUtc = cycleUtc
        };
    }

    /// <summary>Maps <see cref="NonEventMonitoringUnionType.NoWindowReason"/> to its LogText.</summary>
    public static string NoWindowLogText(NonEventMonitoringUnionType d)
    {
        // Reasons not listed here, and IntervalStartDateIgnored without a date, give an empty
        // string.
        return d.NoWindowReason switch
        {
            NoWindowReason.SlidingWindowNotWarmed =>
                "Monitoring is not yet active because insufficient time has passed to establish the sliding window.",
            NoWindowReason.LookbackExcludesStartDay =>
                $"Monitoring is currently disabled because the lookback period ({d.LookbackTimeSpan}) does not cover the selected start day ({d.StartDayOfWeek}) and start time ({d.StartTime}).",
            NoWindowReason.ClearExcludesStartDay =>
                $"Monitoring is currently disabled because no start day ({d.StartDayOfWeek} {d.StartTime}) has occurred since the clear date.",
            NoWindowReason.StartDayIgnored =>
                "Monitoring is currently disabled because the start day matches one of the dates to ignore.",
            NoWindowReason.IntervalStartDateIgnored when d.IgnoredStartDate.HasValue =>
                "Monitoring is disabled for this interval because the start date '" +
                    new DateTime(d.IgnoredStartDate.Value.Year, d.IgnoredStartDate.Value.Month, d.IgnoredStartDate.Value.Day, 0, 0, 0, DateTimeKind.Local).ToShortDateString() +
                    "' is in the list of dates to ignore.",
            NoWindowReason.ClearedDisabled =>
                "Monitoring is currently disabled because the clear time is more recent than the monitoring timespan.",
            NoWindowReason.SlidingWindowClearedDisabled =>
                "Monitoring is currently disabled because the clear date time is more recent than the sliding window lookback period.",
            NoWindowReason.MonthlyClearedDisabled =>
                "This configuration is not monitored for the remainder of the month because of the clear time.",
            _ => string.Empty,
        };
    }

    /// <summary>Evaluates warning and error thresholds against the record count. The window-end
    /// gate on the min-threshold checks means an open-ended (cycle-based) intermediate result
    /// never raises a min-threshold status.
    /// </summary>
    public static ResourceStatusCodeDto EvaluateCount(long count, NonEventMonitoringUnionType d, out string logText)
    {
        // Monitoring counts as disabled only when neither Min is at least 1 and both Max values
        // are exactly -1. For example, Warning 0/-1 with Error 0/-1 returns Normal with the
        // disabled text.
        var isEnabled = !((d.WarningMin < 1) && (d.WarningMax == -1) && (d.ErrorMin < 1) && (d.ErrorMax == -1));

        if (!isEnabled)
        {
            logText = "Monitoring is currently disabled because all threshold settings are disabled.";
            return ResourceStatusCodeDto.Normal;
        }

        // Example: with ErrorMax 10 and WarningMax 5, a count of 12 stops here as Error, while a
        // count of 7 passes on to the warning upper check.
        if (d.ErrorMax >= 0 && count > d.ErrorMax)
        {
            logText = ThresholdLogText(d.ErrorLogText, $"Too many events occurred within the time span. The number of logged events exceeds the error threshold '{d.ErrorMax}'.");
            return ResourceStatusCodeDto.Error;
        }

        // Lower bounds are checked only once the cycle time has reached the window end, since
        // before then the count may still rise. A count of 2 against ErrorMin 5 is Normal
        // mid-window and Error at the window end.
        if (d.CycleUtc >= d.WindowEndUtc && d.ErrorMin >= 0 && count < d.ErrorMin)
        {
            logText = ThresholdLogText(d.ErrorLogText, $"Too few logged events occurred within the search period. The number of logged events does not meet the error threshold '{d.ErrorMin}'.");
            return ResourceStatusCodeDto.Error;
        }

        if (d.WarningMax >= 0 && count > d.WarningMax)
        {
            logText = ThresholdLogText(d.WarningLogText, $"Too many events occurred within the time span. The number of logged events exceeds the warning threshold '{d.WarningMax}'.");
            return ResourceStatusCodeDto.Warning;
        }

        if (d.CycleUtc >= d.WindowEndUtc && d.WarningMin >= 0 && count < d.WarningMin)
        {
            logText = ThresholdLogText(d.WarningLogText, $"Too few logged events occurred within the search period. The number of logged events does not meet the warning threshold '{d.WarningMin}'.");
            return ResourceStatusCodeDto.Warning;
        }

        // Within all enabled bounds the log text is empty, not null.
        logText = string.Empty;
        return ResourceStatusCodeDto.Normal;
    }

    private static string ThresholdLogText(string? configured, string generated)
    {
        // A configured text that is null or blank falls back to the generated message.
        return !string.IsNullOrWhiteSpace(configured) ? configured : generated;
    }
}
