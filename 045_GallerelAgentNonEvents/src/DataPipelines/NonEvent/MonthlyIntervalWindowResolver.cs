/*
 * Works out the date window a monthly check searches, from StartDay and EndDay counted from the
 * month start when positive or from its end when negative. ResolveMonthlyWindow picks each end's
 * month from the clock's local date and converts both ends through the clock. FindReversedWindow
 * replays it day by day to find an end before the start.
 */
using System;
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.NonEvent;

/// <summary>
/// Stateless resolver that computes a find-loop time window from a <see cref="MonthlyInterval"/> definition.
/// </summary>
public static class MonthlyIntervalWindowResolver
{
    /// <summary>
    /// Resolves the find-loop window for a monthly interval, delegating all date/TZ math to <paramref name="clock"/>.
    /// The window always opens at <c>monthly.StartDay</c> 00:00:00 in the local timezone,
    /// rolls back to the previous occurrence when needed, and closes at the end of <c>monthly.EndDay</c>.
    /// </summary>
    /// <param name="monthly">The monthly interval settings.</param>
    /// <param name="clock">The cycle clock supplying local time and a timezone-to-UTC converter.</param>
    /// <returns>A <c>(fromDate, toDate)</c> tuple in UTC, or <see langword="null"/> when day values are unconfigured (0).</returns>
    public static (DateTimeOffset fromDate, DateTimeOffset toDate)? ResolveMonthlyWindow(
        MonthlyInterval monthly,
        CycleClock clock)
    {
        // Zero means unconfigured for either day, so no window is produced.
        if (monthly.StartDay == 0 || monthly.EndDay == 0)
        {
            return null;
        }

        var local = clock.Local;

        int windowYear = local.Year;
        int windowMonth = local.Month;

        int currentMonthDaysInMonth = DateTime.DaysInMonth(windowYear, windowMonth);

        bool bothDaysReferencePriorMonth = monthly.StartDay < 0 && monthly.EndDay < 0;

        // Both days are negative, but today has not yet passed at least one of them in this month.
        // For example, StartDay -3 and EndDay -1 in a 31-day month are days 28 and 30, so this
        // holds through day 30.
        bool bothDaysReferencePriorMonthButDayHasNotYetBeenReached =
            bothDaysReferencePriorMonth &&
            (currentMonthDaysInMonth + monthly.StartDay >= local.Day ||
             currentMonthDaysInMonth + monthly.EndDay >= local.Day);

        if (bothDaysReferencePriorMonth == false || bothDaysReferencePriorMonthButDayHasNotYetBeenReached == true)
        {
            // The start moves to last month when StartDay is negative, when it wraps past a
            // positive EndDay, or when it lies after today. For example, 25 to 5 on the 10th opens
            // on the 25th of last month. On day 31 in the negative example, this block is skipped
            // and the window is days 29 to 31.
            bool startDayReferencesPriorMonth =
                monthly.StartDay < 0 ||
                (monthly.StartDay > monthly.EndDay && monthly.EndDay > 0) ||
                monthly.StartDay > local.Day;

            if (startDayReferencesPriorMonth == true)
            {
                windowMonth--;
            }
        }

        // Rolling back from January lands on December of the previous year; the same holds for
        // toMonth.
        if (windowMonth == 0)
        {
            windowYear--;
            windowMonth = 12;
        }

        // Day numbers are clamped to the resolved month: -3 in a 28-day February is day 26, and 31
        // there is day 28.
        var startResolvedDay = ResolveMonthlyDay(monthly.StartDay, DateTime.DaysInMonth(windowYear, windowMonth));

        var fromDate = clock.LocalToInstant(new DateTime(
            windowYear, windowMonth, startResolvedDay,
            0, 0, 0));

        int toYear = local.Year;
        int toMonth = local.Month;

        // The end stays in the current month unless the start moved back. It then moves back only
        // for a negative EndDay or when both days are still ahead of today. So 20 to 28 on the
        // 10th covers the 20th to the 28th of last month, while 25 to 5 ends on the 5th of this
        // month.
        if (windowMonth != local.Month)
        {
            bool endDayReferencesPriorMonth =
                monthly.EndDay < 0 ||
                (monthly.EndDay > local.Day && monthly.StartDay > local.Day);

            if (endDayReferencesPriorMonth == true)
            {
                toMonth--;
            }
        }

        if (toMonth == 0)
        {
            toYear--;
            toMonth = 12;
        }

        var endResolvedDay = ResolveMonthlyDay(monthly.EndDay, DateTime.DaysInMonth(toYear, toMonth));

        // midnight rollover: end of window = start of next day minus one tick
        var toDate = clock.LocalToInstant(new DateTime(toYear, toMonth, endResolvedDay, 0, 0, 0).AddDays(1).AddTicks(-1));

        return (fromDate, toDate);
    }

    /// <summary>
    /// Finds a calendar date that reverses the window direction in UTC
    /// by testing every day in a two-year range starting 2024-01-01. Returns the first reversed date as a key in a triple tuple,
    /// along with the resolved starting point and ending point of that window.
    /// </summary>
    /// <param name="monthly">The monthly interval settings.</param>
    /// <returns>A triple (reversedDate, startsAt, endsAt) if a reversed window is found; <see langword="null"/> otherwise.</returns>
    public static (DateTime reversedDate, DateTimeOffset startsAt, DateTimeOffset endsAt)? FindReversedWindow(MonthlyInterval monthly)
    {
        var testDate = new DateTime(2024, 1, 1);

        while (testDate.Year <= 2025)
        {
            // Tests noon of each day with a UTC clock. For example, StartDay 30 with EndDay -3 is
            // found on the first day: the window opens December 30 and closes at the end of
            // December 29.
            var clock = CycleClock.FromUtc(testDate.AddHours(12), TimeZoneInfo.Utc);
            var window = ResolveMonthlyWindow(monthly, clock);

            if (window.HasValue == true && window.Value.toDate < window.Value.fromDate)
            {
                return (testDate, window.Value.fromDate, window.Value.toDate);
            }

            testDate = testDate.AddDays(1);
        }

        return null;
    }

    private static int ResolveMonthlyDay(int day, int daysInMonth)
    {
        if (day <= 0)
        {
            // Negative days count back from the month end, so -1 is the last day; values past the
            // start of the month clamp to day 1.
            return Math.Max(1, daysInMonth + 1 + day);
        }

        return Math.Min(day, daysInMonth);
    }
}
