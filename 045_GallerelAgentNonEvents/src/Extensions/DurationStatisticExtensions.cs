/*
 * Turns duration statistics into display rows for the operator screen, and checks whether any
 * measured run went over a threshold. ToViewModels calls ToViewModel once per statistic and looks
 * up each statistic's last reset by its Name through the delegate it is given. ToViewModel fills
 * in the text fields and leaves every measured-only field empty when the statistic was never
 * measured. It hands the hover text and the icon markup to two private builders that test the same
 * four flags in the same order. No state is kept between calls.
 */
using System.Globalization;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.NonEvents.Extensions;
public static class DurationStatisticExtensions
{
    public static bool AnySlowerThan(this IEnumerable<DurationStatistic> statistics, int thresholdSeconds)
    {
        // The 1000L literal makes the multiplication run in long, so a large second count cannot
        // overflow int; for example 3 seconds becomes 3000, which is then compared with
        // MaxDuration in milliseconds.
        long thresholdMs = thresholdSeconds * 1000L;

        // Unmeasured statistics never count, whatever their MaxDuration holds. The comparison is
        // strict, so a maximum equal to the threshold (3000 > 3000) is false, and an empty
        // sequence gives false.
        return statistics.Any(statistic => statistic.Measured && statistic.MaxDuration > thresholdMs);
    }

    /// <summary>
    /// Builds the user-facing duration row for one monitored configuration, including the
    /// last reset described by <paramref name="lastClear"/>.
    /// </summary>
    public static DurationStatisticViewModel ToViewModel(
        this DurationStatistic statistic,
        LastClear? lastClear,
        CycleClock hostClock)
    {
        // Measured-only fields fall back to empty strings so an unmeasured row shows blanks.
        // LastRun uses the "u" format and LastRunUTC uses the default ToString.
        // LastClearUntilMidnight is computed only when a shown reset exists, and it is empty when
        // HostDayEndedBy returns null.
        var viewModel = new DurationStatisticViewModel
        {
            Name = statistic.Name,
            LastDuration = statistic.Measured ? statistic.LastDuration.ToString(CultureInfo.InvariantCulture) : string.Empty,
            MaxDurationTitle = statistic.Measured ? $"{statistic.MaxDuration} (ms)" : string.Empty,
            LastRunTitle = BuildLastRunTitle(statistic),
            ScheduleIcon = BuildScheduleIcon(statistic),
            LastRun = statistic.Measured ? statistic.LastRunAt.ToString("u") : string.Empty,
            LastRunUTC = statistic.Measured ? statistic.LastRunAt.ToString() : string.Empty,

            LastClearDateTime = lastClear?.ShownAt?.UtcDateTime.ToString("u") ?? string.Empty,

            LastClearUntilMidnight = lastClear?.ShownAt is { } hostClear
                ? hostClock.HostDayEndedBy(hostClear)?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? string.Empty
                : string.Empty,

            LastClearLabel = lastClear?.Label ?? string.Empty,
            LastClearTitle = lastClear?.Title ?? string.Empty,

            FriendlyDuration = statistic.Measured
                ? TimeSpans.ToReadableString(TimeSpans.Floor(TimeSpan.FromMilliseconds(statistic.MaxDuration), 1), 1)
                : string.Empty,
        };

        return viewModel;
    }

    /// <summary>
    /// The list is built at once, so lastClearOf runs once per statistic during this call. A null
    /// result goes through as "no reset", which leaves the reset fields empty.
    /// </summary>
    public static List<DurationStatisticViewModel> ToViewModels(
        this IEnumerable<DurationStatistic> statistics,
        Func<string, LastClear?> lastClearOf,
        CycleClock hostClock)
        => statistics.Select(statistic => statistic.ToViewModel(lastClearOf(statistic.Name), hostClock)).ToList();

    /// <summary>
    /// The "Last Run" hover text explaining which interval kinds and schedules the configuration uses.
    /// </summary>
    private static string BuildLastRunTitle(DurationStatistic statistic)
    {
        // Each flag that applies adds one line ending in CRLF, in the fixed order Full, Partial,
        // Monthly, followed by exactly one of the two schedule lines. The result is therefore
        // never empty; a Full interval with a schedule gives two lines.
        string lastRunTitle = string.Empty;

        if (statistic.IsFullInterval)
        {
            lastRunTitle += "This configuration uses a Full interval.\r\n";
        }

        if (statistic.HasPartialIntervals)
        {
            lastRunTitle += "This configuration uses one or more Partial intervals.\r\n";
        }

        if (statistic.HasMonthlyIntervals)
        {
            lastRunTitle += "This configuration uses one or more Monthly intervals.\r\n";
        }

        if (statistic.HasSchedule)
        {
            lastRunTitle += "This configuration runs according to one or more schedules.\r\n";
        }
        else
        {
            lastRunTitle += "This configuration runs frequently because it does not have a schedule.\r\n";
        }

        return lastRunTitle;
    }

    /// <summary>
    /// The icons showing which interval kinds and schedules the configuration uses.
    /// </summary>
    private static string BuildScheduleIcon(DurationStatistic statistic)
    {
        // The flags are tested in the same order as BuildLastRunTitle, so the icons line up with
        // the title lines. Each icon ends in a space, and either the schedule icon or the
        // no-schedule icon is always added, so at least one icon shows.
        string scheduleIcon = string.Empty;

        if (statistic.IsFullInterval)
        {
            scheduleIcon += "<i class=\"far fa-fw fa-arrows-left-right\"></i> ";
        }

        if (statistic.HasPartialIntervals)
        {
            scheduleIcon += "<i class=\"far fa-fw fa-sliders-v\"></i> ";
        }

        if (statistic.HasMonthlyIntervals)
        {
            scheduleIcon += "<i class=\"far fa-fw fa-calendar\"></i> ";
        }

        if (statistic.HasSchedule)
        {
            scheduleIcon += "<i class=\"far fa-fw fa-calendar-alt\"></i> ";
        }
        else
        {
            scheduleIcon += "<i class=\"far fa-fw fa-rabbit\"></i> ";
        }

        return scheduleIcon;
    }
}
