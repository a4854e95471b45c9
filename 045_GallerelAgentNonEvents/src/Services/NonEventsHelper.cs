using Gallerel.Agent.NonEvents.Models;
using Gallerel.Agent.NonEvents.Models.Settings;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Agent.NonEvents.Services
{
    /// <summary>
    /// Provides extension methods and utilities for scheduling and monitoring non-event behaviors,
    /// including scheduling interval checks, ignore date handling, and date parsing.
    /// </summary>
    public static class NonEventsHelper
    {
        #region Schedule

        /// <summary>
        /// Determines whether the current scheduled task should run at the specified absolute instant
        /// based on the configured scheduling intervals and last run time. The caller supplies one
        /// <see cref="CycleClock"/> per cycle.
        /// </summary>
        /// <param name="locationConfiguration">The monitored object containing scheduling configuration.</param>
        /// <param name="clock">The cycle's local and UTC readings of one instant.</param>
        /// <param name="lastRunUtc">UTC timestamp of the last recorded run.</param>
        /// <returns><c>true</c> if the task should run now; otherwise, <c>false</c>.</returns>
        public static bool IsScheduledNow(this BaseView locationConfiguration, CycleClock clock, DateTime lastRunUtc)
        {
            // Ordering makes intervals be tried by weekday (as DayOfWeekComparer ranks them), then
            // by start time. Any stops at the first interval that is both due and open. An
            // interval without Start sorts as Sunday at midnight. TimeSpan.Parse throws on an
            // unparsable Start.Time, and IsIntervalDue throws on an unparsable Interval, so one
            // bad entry fails the whole call rather than being skipped.
            return locationConfiguration.SchedulingIntervals
                .OrderBy(t => t.Start?.DayOfWeek ?? DayOfWeek.Sunday, new DayOfWeekComparer())
                .ThenBy(t => TimeSpan.Parse(t.Start?.Time ?? "00:00:00", CultureInfo.InvariantCulture))
                .Any(scheduleInterval =>
                    IsIntervalDue(clock.Utc, lastRunUtc, scheduleInterval) &&
                    IsWithinScheduledTime(clock.Local, scheduleInterval));
        }

        /// <summary>
        /// Determines whether the specified instant falls within any configured schedule window.
        /// </summary>
        /// <param name="locationConfiguration">The monitored object containing scheduling configuration.</param>
        /// <param name="clock">The cycle's local and UTC readings of one instant.</param>
        /// <returns><c>true</c> if the instant is within a schedule window; otherwise, <c>false</c>.</returns>
        public static bool IsWithinSchedule(this BaseView locationConfiguration, CycleClock clock)
        {
            // Open if any one configured window contains the local reading; the due interval is
            // not considered here.
            return locationConfiguration.SchedulingIntervals.Any(scheduleInterval => scheduleInterval.IsWithinWindow(clock));
        }

        /// <summary>
        /// Determines whether the specified instant falls within this schedule window.
        /// </summary>
        /// <param name="scheduleInterval">The schedule configuration.</param>
        /// <param name="clock">The cycle's local and UTC readings of one instant.</param>
        /// <returns><c>true</c> if the instant is within the window; otherwise, <c>false</c>.</returns>
        public static bool IsWithinWindow(this ScheduleInterval scheduleInterval, CycleClock clock)
        {
            // Window membership uses only the local reading, since windows are configured in local
            // wall time.
            return IsWithinScheduledTime(clock.Local, scheduleInterval);
        }

        /// <summary>
        /// Resolves the window's local start and end clock times.
        /// </summary>
        /// <param name="scheduleInterval">The schedule configuration.</param>
        /// <param name="startTime">The window start time on the start day.</param>
        /// <param name="endTime">The window end time on the end day.</param>
        /// <returns><c>true</c> if both times could be parsed; otherwise, <c>false</c>.</returns>
        public static bool TryGetWindowEdges(ScheduleInterval scheduleInterval, out TimeSpan startTime, out TimeSpan endTime)
        {
            // Outputs are zeroed first, so a false return never leaves partly parsed values
            // behind.
            startTime = default;
            endTime = default;

            // A window needs both edges; a missing one is reported as unresolvable rather than
            // throwing.
            if (scheduleInterval.Start is null || scheduleInterval.End is null)
            {
                return false;
            }

            return TimeSpan.TryParse(scheduleInterval.Start.Time, CultureInfo.InvariantCulture, out startTime)
                && TimeSpan.TryParse(scheduleInterval.End.Time, CultureInfo.InvariantCulture, out endTime);
        }

        /// <summary>
        /// Resolves how long the schedule window stays open once it has begun.
        /// </summary>
        /// <param name="scheduleInterval">The schedule configuration.</param>
        /// <param name="duration">The open duration when resolved.</param>
        /// <returns><c>true</c> if the duration could be resolved; otherwise, <c>false</c>.</returns>
        public static bool TryGetWindowDuration(ScheduleInterval scheduleInterval, out TimeSpan duration)
        {
            duration = TimeSpan.Zero;

            if (!TryGetWindowEdges(scheduleInterval, out var startTime, out var endTime))
            {
                return false;
            }

            // A single range spans the days from its start weekday to its end weekday;
            // a multiple-days window opens and closes on the same day.
            var dayCount = scheduleInterval.Type switch
            {
                ScheduleType.SingleRange => ((int)scheduleInterval.End!.DayOfWeek - (int)scheduleInterval.Start!.DayOfWeek + 7) % 7,
                ScheduleType.MultipleDays => 0,
                _ => -1
            };

            // Only the two known schedule types have a length; any other type is unresolvable.
            if (dayCount < 0)
            {
                return false;
            }

            // Friday 18:00 to Monday 06:00 gives 3 days + 06:00 - 18:00 = 2.5 days. A same-day
            // window whose end is not after its start comes out zero or negative and is rejected
            // below.
            duration = TimeSpan.FromDays(dayCount) + endTime - startTime;

            // A zero or negative length is treated as not resolved, so callers only ever get a
            // positive duration.
            return duration > TimeSpan.Zero;
        }

        /// <summary>
        /// Resolves the local instant the active schedule window opened.
        /// </summary>
        /// <param name="scheduleInterval">The schedule configuration.</param>
        /// <param name="nowLocal">The current local time.</param>
        /// <param name="openedAtLocal">The local window-open instant when resolved.</param>
        /// <returns><c>true</c> if the window has opened and could be resolved; otherwise, <c>false</c>.</returns>
        public static bool TryGetWindowOpenedAt(ScheduleInterval scheduleInterval, DateTime nowLocal, out DateTime openedAtLocal)
        {
            openedAtLocal = default;

            if (!TryGetWindowEdges(scheduleInterval, out var startTime, out var endTime))
            {
                return false;
            }

            if (scheduleInterval.Type == ScheduleType.MultipleDays)
            {
                // The most recent enabled weekday whose start edge has been reached.
                var day = nowLocal.Date;
                // If today's start edge is still ahead, the search begins yesterday, so the
                // instant found is never in the future.
                if (day.Add(startTime) > nowLocal)
                {
                    day = day.AddDays(-1);
                }

                // Looks back over one full week at most. If no weekday is enabled, or DaysOfWeek
                // is null, nothing is found and the method returns false.
                for (var i = 0; i < 7; i++)
                {
                    if (CheckIfDayOfWeekWithinSelectedDaysOfWeek(day.DayOfWeek, scheduleInterval.DaysOfWeek))
                    {
                        openedAtLocal = day.Add(startTime);
                        return true;
                    }

                    day = day.AddDays(-1);
                }

                return false;
            }

            // Other schedule types have no defined opening instant.
            if (scheduleInterval.Type != ScheduleType.SingleRange)
            {
                return false;
            }

            // The nearest past occurrence of the window's start weekday and time.
            var startOfWeek = nowLocal.Date.AddDays(-(((int)nowLocal.DayOfWeek - (int)scheduleInterval.Start!.DayOfWeek + 7) % 7));
            openedAtLocal = startOfWeek.Add(startTime);

            // Only reached on the start weekday itself, before the start time. The window then
            // last opened a week earlier, so the result is never after nowLocal.
            if (openedAtLocal > nowLocal)
            {
                openedAtLocal = openedAtLocal.AddDays(-7);
            }

            return true;
        }

        /// <summary>
        /// Checks whether the scheduling interval is due for execution.
        /// </summary>
        /// <param name="nowUtc">The current UTC time.</param>
        /// <param name="lastRunUtc">The UTC time of the last run.</param>
        /// <param name="scheduleInterval">The scheduling interval.</param>
        /// <returns><c>true</c> if due for execution; otherwise, <c>false</c>.</returns>
        private static bool IsIntervalDue(DateTime nowUtc, DateTime lastRunUtc, ScheduleInterval scheduleInterval)
        {
            // Interval between executions
            return nowUtc > lastRunUtc.Add(TimeSpan.Parse(scheduleInterval.Interval, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Checks whether the current local time is within the scheduled time window.
        /// </summary>
        /// <param name="nowLocal">The current local time.</param>
        /// <param name="scheduleInterval">The scheduling interval.</param>
        /// <returns><c>true</c> if within the scheduled time; otherwise, <c>false</c>.</returns>
        private static bool IsWithinScheduledTime(DateTime nowLocal, ScheduleInterval scheduleInterval)
        {
            // Schedule types other than these two are never in window.
            if (scheduleInterval.Type == ScheduleType.SingleRange)
            {
                return CheckSingleRangeSchedule(nowLocal, scheduleInterval);
            }
            else if (scheduleInterval.Type == ScheduleType.MultipleDays)
            {
                return CheckMultipleDaysSchedule(nowLocal, scheduleInterval);
            }
            return false;
        }

        /// <summary>
        /// Checks whether the current local time is within a single-range schedule.
        /// </summary>
        /// <param name="nowLocal">The current local time.</param>
        /// <param name="scheduleInterval">The scheduling interval.</param>
        /// <returns><c>true</c> if within the schedule; otherwise, <c>false</c>.</returns>
        private static bool CheckSingleRangeSchedule(DateTime nowLocal, ScheduleInterval scheduleInterval)
        {
            // A range missing either edge never matches.
            if (scheduleInterval.Start is null || scheduleInterval.End is null)
            {
                return false;
            }

            var weekdayIsWithinRange = WeekDayIsBetweenInclusive(nowLocal.DayOfWeek, scheduleInterval.Start.DayOfWeek, scheduleInterval.End.DayOfWeek);
            return weekdayIsWithinRange && CheckIfTimeOfDayIsBetween(nowLocal, scheduleInterval.Start, scheduleInterval.End);
        }

        /// <summary>
        /// Checks whether the current local time is within a multiple days schedule.
        /// </summary>
        /// <param name="nowLocal">The current local time.</param>
        /// <param name="scheduleInterval">The scheduling interval.</param>
        /// <returns><c>true</c> if within the schedule; otherwise, <c>false</c>.</returns>
        private static bool CheckMultipleDaysSchedule(DateTime nowLocal, ScheduleInterval scheduleInterval)
        {
            // Both edges are needed because their times bound each selected day.
            if (scheduleInterval.Start is null || scheduleInterval.End is null)
            {
                return false;
            }

            var weekdayIsWithinRange = CheckIfDayOfWeekWithinSelectedDaysOfWeek(nowLocal.DayOfWeek, scheduleInterval.DaysOfWeek);
            return weekdayIsWithinRange && CheckIfTimeOfDayWithinStartAndEndDayTime(nowLocal.TimeOfDay, scheduleInterval.Start, scheduleInterval.End);
        }

        /// <summary>
        /// Checks whether a given weekday falls within an inclusive range.
        /// </summary>
        /// <param name="weekday">The weekday to check.</param>
        /// <param name="inclusiveStart">The inclusive start weekday.</param>
        /// <param name="inclusiveEnd">The inclusive end weekday.</param>
        /// <returns><c>true</c> if within range; otherwise, <c>false</c>.</returns>
        public static bool WeekDayIsBetweenInclusive(DayOfWeek weekday, DayOfWeek inclusiveStart, DayOfWeek inclusiveEnd)
        {
            // When start is after end, the range wraps the week end. Friday (5) to Monday (1)
            // accepts Friday, Saturday, Sunday and Monday. Equal ends accept only that one
            // weekday.
            if (inclusiveStart <= inclusiveEnd)
            {
                return weekday >= inclusiveStart && weekday <= inclusiveEnd;
            }
            else
            {
                return weekday >= inclusiveStart || weekday <= inclusiveEnd;
            }
        }

        /// <summary>
        /// Checks whether a given day of week is selected in the days of week configuration.
        /// </summary>
        /// <param name="dayOfWeek">The day of week to check.</param>
        /// <param name="daysOfWeek">The configuration of selected days.</param>
        /// <returns><c>true</c> if selected; otherwise, <c>false</c>.</returns>
        private static bool CheckIfDayOfWeekWithinSelectedDaysOfWeek(DayOfWeek dayOfWeek, DaysOfWeek daysOfWeek)
        {
            // Null selection means no day is selected.
            if (daysOfWeek is null)
            {
                return false;
            }

            return dayOfWeek switch
            {
                DayOfWeek.Monday => daysOfWeek.Monday,
                DayOfWeek.Tuesday => daysOfWeek.Tuesday,
                DayOfWeek.Wednesday => daysOfWeek.Wednesday,
                DayOfWeek.Thursday => daysOfWeek.Thursday,
                DayOfWeek.Friday => daysOfWeek.Friday,
                DayOfWeek.Saturday => daysOfWeek.Saturday,
                DayOfWeek.Sunday => daysOfWeek.Sunday,
                _ => false
            };
        }

        /// <summary>
        /// Checks whether the time of day is within the start and end time.
        /// </summary>
        /// <param name="timeOfTheDay">The time of day to check.</param>
        /// <param name="start">The start time configuration.</param>
        /// <param name="end">The end time configuration.</param>
        /// <returns><c>true</c> if within range; otherwise, <c>false</c>.</returns>
        private static bool CheckIfTimeOfDayWithinStartAndEndDayTime(TimeSpan timeOfTheDay, DayTime start, DayTime end)
        {
            var isMonitoringTimeOfTheDay = false;

            // Both edges are inclusive. An edge that fails to parse, or a start later than the
            // end, means the time is never inside.
            if (TimeSpan.TryParse(start.Time, CultureInfo.InvariantCulture, out var dayTimeStart)
                && TimeSpan.TryParse(end.Time, CultureInfo.InvariantCulture, out var dayTimeEnd)
                && dayTimeStart <= timeOfTheDay && timeOfTheDay <= dayTimeEnd)
            {
                isMonitoringTimeOfTheDay = true;
            }

            return isMonitoringTimeOfTheDay;
        }

        /// <summary>
        /// Checks whether the time of day is between schedule start and end.
        /// </summary>
        /// <param name="nowLocal">The current local time.</param>
        /// <param name="start">The start time configuration.</param>
        /// <param name="end">The end time configuration.</param>
        /// <returns><c>true</c> if within range; otherwise, <c>false</c>.</returns>
        private static bool CheckIfTimeOfDayIsBetween(DateTime nowLocal, DayTime start, DayTime end)
        {
            var isMonitoringTimeOfTheDay = false;
            var timeOfTheDay = nowLocal.TimeOfDay;
            var dayOfWeek = nowLocal.DayOfWeek;

            // Days strictly between the start and end weekdays are open all day. This relies on
            // the caller having already checked that the weekday lies in the range.
            if (dayOfWeek != start.DayOfWeek && dayOfWeek != end.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = true;
            }
            else if (dayOfWeek == start.DayOfWeek && dayOfWeek == end.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = CheckIfTimeOfDayWithinStartAndEndDayTime(timeOfTheDay, start, end);
            }
            else if (dayOfWeek == start.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = CheckIfTimeOfDayIsAfterStartTimeInclusive(start, isMonitoringTimeOfTheDay, timeOfTheDay);
            }
            else if (dayOfWeek == end.DayOfWeek)
            {
                isMonitoringTimeOfTheDay = CheckIfTimeOfDayIsBeforeEndTimeInclusive(end, isMonitoringTimeOfTheDay, timeOfTheDay);
            }

            return isMonitoringTimeOfTheDay;
        }

        /// <summary>
        /// Checks whether the time of day is after the start time (inclusive).
        /// </summary>
        /// <param name="start">The start time configuration.</param>
        /// <param name="isMonitoringTimeOfTheDay">Current monitored state.</param>
        /// <param name="timeOfTheDay">The current time of day.</param>
        /// <returns>Updated monitored state.</returns>
        private static bool CheckIfTimeOfDayIsAfterStartTimeInclusive(DayTime start, bool isMonitoringTimeOfTheDay, TimeSpan timeOfTheDay)
        {
            // An unparsable start time leaves the state passed in unchanged, which is false in the
            // only caller.
            if (TimeSpan.TryParse(start.Time, CultureInfo.InvariantCulture, out var startTimeOfDay) && timeOfTheDay >= startTimeOfDay)
            {
                isMonitoringTimeOfTheDay = true;
            }

            return isMonitoringTimeOfTheDay;
        }

        /// <summary>
        /// Checks whether the time of day is before the end time (inclusive).
        /// </summary>
        /// <param name="end">The end time configuration.</param>
        /// <param name="isMonitoringTimeOfTheDay">Current monitored state.</param>
        /// <param name="timeOfTheDay">The current time of day.</param>
        /// <returns>Updated monitored state.</returns>
        private static bool CheckIfTimeOfDayIsBeforeEndTimeInclusive(DayTime end, bool isMonitoringTimeOfTheDay, TimeSpan timeOfTheDay)
        {
            // An unparsable end time leaves the state passed in unchanged, which is false in the
            // only caller.
            if (TimeSpan.TryParse(end.Time, CultureInfo.InvariantCulture, out var endTimeOfDay) && timeOfTheDay <= endTimeOfDay)
            {
                isMonitoringTimeOfTheDay = true;
            }

            return isMonitoringTimeOfTheDay;
        }

        #endregion

        #region Ignore Dates

        /// <summary>
        /// Determines whether a candidate UTC date matches any ignored date, resolving relative
        /// tokens against the given UTC reference.
        /// </summary>
        /// <param name="ignoreDates">List of ignored dates.</param>
        /// <param name="now">The UTC reference instant for resolving date tokens.</param>
        /// <param name="candidate">The candidate UTC date.</param>
        /// <returns>The matching ignored date resolution, or <c>null</c> if none matched.</returns>
        public static IgnoreDateMatch? MatchIgnoredDate(List<IgnoreDate>? ignoreDates, DateTimeOffset now, DateTimeOffset candidate)
        {
            // DateTime takes the offset's own wall-clock reading and drops the offset. The caller
            // must therefore pass a UTC offset for the comparison to be in UTC.
            return MatchIgnoredDate(ignoreDates, now, candidate.DateTime);
        }

        /// <summary>
        /// Determines whether a candidate date matches any ignored date, resolving relative
        /// tokens against the given UTC reference.
        /// </summary>
        /// <param name="ignoreDates">List of ignored dates.</param>
        /// <param name="now">The UTC reference instant for resolving date tokens.</param>
        /// <param name="candidate">The candidate date (UTC wall time).</param>
        /// <returns>The matching ignored date resolution, or <c>null</c> if none matched.</returns>
        public static IgnoreDateMatch? MatchIgnoredDate(List<IgnoreDate>? ignoreDates, DateTimeOffset now, DateTime candidate)
        {
            if (ignoreDates == null)
            {
                return null;
            }

            // Every entry is resolved before any comparison, and the earliest resolved day is
            // returned first. DateTime.Parse throws on text it cannot read, so one unparsable
            // entry aborts the whole match rather than being skipped.
            foreach (var match in ignoreDates
                .Select(igd => new IgnoreDateMatch(igd.Date, GetIgnoredDate(igd, now)))
                .OrderBy(m => m.Resolved))
            {
                // Only the calendar day is compared; the time of day on both sides is ignored.
                if (candidate.Day == match.Resolved.Day
                    && candidate.Month == match.Resolved.Month
                    && candidate.Year == match.Resolved.Year)
                {
                    return match;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the DateTime of an ignored date, resolving relative tokens (YYYY, MM, DD)
        /// against the given UTC reference.
        /// </summary>
        /// <param name="ignoredDate">The ignored date.</param>
        /// <param name="now">The UTC reference instant, so the value is deterministic and side-effect free.</param>
        /// <returns>The resolved DateTime.</returns>
        public static DateTime GetIgnoredDate(IgnoreDate ignoredDate, DateTimeOffset now)
        {
            // Throws when the resolved text is not a date; DescribeIgnoreDate uses TryParse
            // instead, so logging an entry never throws.
            return DateTime.Parse(ResolveIgnoreDateTokens(ignoredDate, now), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Describes an ignore-date configuration and whether a candidate date matched it,
        /// for an agent's debug log/trace output.
        /// </summary>
        /// <param name="ignoreDates">List of ignored dates.</param>
        /// <param name="now">The UTC reference instant used to resolve date tokens.</param>
        /// <param name="candidate">The date resolved this cycle, or <c>null</c> when it could not be resolved
        /// (the ignore check then never ran). Ignore dates match calendar days only, so a candidate
        /// from later this day resolves the same ignore date as one from earlier this morning.</param>
        /// <param name="candidateLabel">Label for the resolved candidate (for instance "latest database date").</param>
        /// <returns>A short human-readable description suitable for a log/trace line.</returns>
        public static string DescribeIgnoreDateCheck(List<IgnoreDate>? ignoreDates, DateTimeOffset now, DateTime? candidate, string candidateLabel)
        {
            if (ignoreDates == null || ignoreDates.Count == 0)
            {
                return "none configured";
            }

            // Every entry is listed, with its resolution for this reference instant, even though
            // none matched.
            string configured = string.Join(", ", ignoreDates.Select(igd => DescribeIgnoreDate(igd, now)));

            // A null candidate means the ignore check did not run this cycle. That is reported
            // differently from a checked date that simply did not match.
            if (!candidate.HasValue)
            {
                return $"{configured} not evaluated ({candidateLabel} unresolved this cycle)";
            }

            return $"{configured} not matched to {candidateLabel} {FormatIgnoreDay(candidate.Value)}";
        }

        /// <summary>
        /// Describes a single ignore-date entry and its resolved day, for an agent's debug log/trace output.
        /// </summary>
        /// <param name="ignoredDate">The ignored date entry.</param>
        /// <param name="now">The UTC reference instant used to resolve date tokens.</param>
        /// <returns>A short human-readable description suitable for a log/trace line.</returns>
        public static string DescribeIgnoreDate(IgnoreDate ignoredDate, DateTimeOffset now)
        {
            var configured = ignoredDate.Date ?? string.Empty;
            var resolvedText = ResolveIgnoreDateTokens(ignoredDate, now);

            if (!DateTime.TryParse(resolvedText, CultureInfo.InvariantCulture, DateTimeStyles.None, out var resolved))
            {
                return $"'{configured}' (unparsable)";
            }

            var day = FormatIgnoreDay(resolved);

            // The arrow form appears only when token substitution changed the text, so a literal
            // date is shown once.
            return !string.Equals(configured, resolvedText, StringComparison.Ordinal) ? $"{configured} => {day}" : day;
        }

        /// <summary>
        /// Describes a resolved ignore-date match (the configured entry and the day it resolved to)
        /// for an agent's debug log/trace output.
        /// </summary>
        /// <param name="match">The resolution of the matched ignore-date entry.</param>
        /// <returns>A short human-readable description suitable for a log/trace line.</returns>
        public static string DescribeIgnoreDate(IgnoreDateMatch match)
        {
            var template = match.Template;

            // An empty template, or one already equal to the formatted day, shows just the day
            // instead of repeating it.
            if (template is null or { Length: <= 0 } || string.Equals(template, FormatIgnoreDay(match.Resolved), StringComparison.Ordinal))
            {
                return FormatIgnoreDay(match.Resolved);
            }

            return $"{template} => {FormatIgnoreDay(match.Resolved)}";
        }

        /// <summary>
        /// Resolves the relative date tokens (YYYY, MM, DD) in an ignored date against the given UTC reference.
        /// </summary>
        /// <param name="ignoredDate">The ignored date entry.</param>
        /// <param name="now">The reference instant.</param>
        /// <returns>The ignored date with tokens replaced by their current values.</returns>
        private static string ResolveIgnoreDateTokens(IgnoreDate ignoredDate, DateTimeOffset now)
        {
            var date = ignoredDate.Date ?? string.Empty;
            // Tokens become unpadded numbers: a third month gives "3", not "03". YYYY is replaced
            // first, so its letters are gone before the shorter tokens are searched for.
            return date.Replace("YYYY", now.Year.ToString())
                       .Replace("MM", now.Month.ToString())
                       .Replace("DD", now.Day.ToString());
        }

        /// <summary>
        /// Formats a calendar day for display and matching (yyyy-MM-dd).
        /// </summary>
        /// <param name="day">The day to format.</param>
        /// <returns>The formatted day.</returns>
        public static string FormatIgnoreDay(DateTime day)
        {
            return day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Formats a UTC calendar day for display and matching (yyyy-MM-dd).
        /// </summary>
        /// <param name="day">The UTC day to format.</param>
        /// <returns>The formatted day.</returns>
        public static string FormatIgnoreDay(DateTimeOffset day)
        {
            return FormatIgnoreDay(day.DateTime);
        }

        /// <summary>
        /// Tries to parse a date string and returns it as UTC.
        /// </summary>
        /// <param name="dateString">The date string to parse.</param>
        /// <param name="utcDate">The parsed date now as UTC.</param>
        /// <returns>True if parsed; otherwise, false.</returns>
        public static bool TryParseDate(string dateString, out DateTime utcDate)
        {
            // AssumeUniversal reads text without an offset as UTC. AdjustToUniversal converts text
            // with an offset to UTC, so the result is always a UTC time.
            return DateTime.TryParse(dateString, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out utcDate);
        }

        #endregion

        /// <summary>
        /// Returns the monthly resource name for the non-event.
        /// </summary>
        /// <param name="nonEventView">The non-event configuration.</param>
        /// <param name="monthlyInterval">The monthly interval configuration.</param>
        /// <returns>The monthly resource name.</returns>
        public static string GetMonthlyResourceName(NonEventView nonEventView, MonthlyInterval monthlyInterval)
        {
            // Positive days take ordinal wording; zero and negative days take the
            // count-from-month-end wording.
            string startDayWithSuffix = monthlyInterval.StartDay > 0
                ? AddOrdinalNumberSuffix(monthlyInterval.StartDay)
                : AddNegativeDaySuffix(monthlyInterval.StartDay);
            string endDayWithSuffix = monthlyInterval.EndDay > 0
                ? AddOrdinalNumberSuffix(monthlyInterval.EndDay)
                : AddNegativeDaySuffix(monthlyInterval.EndDay);

            // Identical start and end wording collapses to a single day, so "5:th - 5:th" is shown
            // as "5:th".
            return startDayWithSuffix != endDayWithSuffix
                ? $"{nonEventView.Name}, Monthly Interval: '{startDayWithSuffix} - {endDayWithSuffix}'"
                : $"{nonEventView.Name}, Monthly Interval: '{startDayWithSuffix}'";
        }

        /// <summary>
        /// Adds a suffix to negative day numbers (e.g., -1 to "last day of month").
        /// </summary>
        /// <param name="day">The negative day number.</param>
        /// <returns>The day with suffix.</returns>
        internal static string AddNegativeDaySuffix(int day)
        {
            // The last three days from the month end have fixed wording. Further back, -4 becomes
            // "4:th last day of month".
            return day switch
            {
                -1 => "last day of month",
                -2 => "second last day of month",
                -3 => "third last day of month",
                _ => AddOrdinalNumberSuffix(day * -1) + " last day of month"
            };
        }

        /// <summary>
        /// Adds an ordinal suffix (e.g., st, nd, rd, th) to a positive day number.
        /// </summary>
        /// <param name="day">The day number.</param>
        /// <returns>The day with suffix.</returns>
        private static string AddOrdinalNumberSuffix(int day)
        {
            var ordinalSuffix = "th";

            var ones = day % 10;
            var tens = day % 100;

            // 11, 12 and 13 always take "th", and so do 111 to 113, because the check uses the
            // last two digits. Other endings in 1, 2 or 3 take "st", "nd" or "rd": 21 gives "st".
            if (tens is not (11 or 12 or 13))
            {
                switch (ones)
                {
                    case 1: ordinalSuffix = "st"; break;
                    case 2: ordinalSuffix = "nd"; break;
                    case 3: ordinalSuffix = "rd"; break;
                }
            }

            // A colon separates the number from its suffix, so 22 renders as "22:nd".
            return $"{day}:{ordinalSuffix}";
        }

        /// <summary>
        /// True for a time of day, 00:00:00 up to but not including 24:00:00.
        /// </summary>
        public static bool IsTimeOfDay(TimeSpan time) => time >= TimeSpan.Zero && time < TimeSpan.FromDays(1);

        /// <summary>
        /// True when the candidate day (the day a window or a chain starts) is one of the ignored
        /// dates, resolved against <paramref name="now"/>.
        /// </summary>
        public static bool SkipIfStartsOnThisDate(List<IgnoreDate>? ignoreDates, DateTimeOffset now, DateTimeOffset candidate)
            => MatchIgnoredDate(ignoreDates, now, candidate).HasValue;

        /// <summary>
        /// True when a whole group falls on one ignored date: its first and its last log event are
        /// both on that day.
        /// </summary>
        public static bool IsOnIgnoreDate(DateTimeOffset firstLogDateTime, DateTimeOffset lastLogDateTime, List<IgnoreDate>? ignoreDates)
            => MatchIgnoredDate(ignoreDates, firstLogDateTime, firstLogDateTime) is { } first
               && MatchIgnoredDate(ignoreDates, lastLogDateTime, lastLogDateTime) is { } last
               && first.Resolved.Date == last.Resolved.Date;

        /// <summary>
        /// The days a monthly interval spans, in the wording of <see cref="GetMonthlyResourceName"/>,
        /// for example "1:st - last day of month", or a single day when both ends read the same.
        /// </summary>
        public static string GetMonthlyDayRange(MonthlyInterval monthlyInterval)
        {
            var start = monthlyInterval.StartDay > 0 ? AddOrdinalNumberSuffix(monthlyInterval.StartDay) : AddNegativeDaySuffix(monthlyInterval.StartDay);
            var end = monthlyInterval.EndDay > 0 ? AddOrdinalNumberSuffix(monthlyInterval.EndDay) : AddNegativeDaySuffix(monthlyInterval.EndDay);

            return start != end ? $"{start} - {end}" : start;
        }
    }
}
