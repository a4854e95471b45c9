using System;
using System.Linq;
using System.Text.RegularExpressions;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.MonitoringAgent.FileFolder.Models.Interfaces;
using Gallerel.MonitoringAgent.FileFolder.Models.Settings;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    /// <summary>
    /// File filters, the age and count evaluation of a location, child folder exclusion by regular
    /// expression and the scheduling windows.
    /// </summary>
    public static class FilterHelper
    {
        /// <summary>
        /// True when the name does not match the location's Filter (a case-insensitive regular
        /// expression), or the size filter is on and the size is outside Min..Max (or, when Max is
        /// below Min, inside the gap between them).
        /// </summary>
        public static bool IgnoreFile(BaseLocationConfiguration location, string fileName, long sizeInBytes)
        {
            if (!string.IsNullOrWhiteSpace(location.Filter) && !Regex.IsMatch(fileName, location.Filter, RegexOptions.IgnoreCase))
                return true;

            if (location.FilterSizeEnabled)
            {
                if (location.FilterSizeMax < location.FilterSizeMin)
                    return location.FilterSizeMax < sizeInBytes && sizeInBytes < location.FilterSizeMin;

                return sizeInBytes < location.FilterSizeMin || location.FilterSizeMax < sizeInBytes;
            }

            return false;
        }

        /// <summary>
        /// Files past the error age give Error, else files past the warning age give Warning; with
        /// count evaluation on, more files than ErrorCount (or WarningCount) raise the status.
        /// The location's own message goes on the line before the generated text.
        /// </summary>
        public static ResourceStatusCode Evaluate(BaseLocationConfiguration location, int totalFileCount, int errorFileCount, int warningFileCount, out string logText)
        {
            var statusCode = ResourceStatusCode.Success;
            logText = location.SuccessMessage ?? string.Empty;

            if (errorFileCount > 0)
            {
                statusCode = ResourceStatusCode.Error;
                logText = LogText(location.ErrorMessage, $"{errorFileCount} file(s) in the specified folder have surpassed the error threshold time limit of {TimeSpan.Parse(location.ErrorTimeSpan).ToReadableString()}");
            }
            else if (warningFileCount > 0)
            {
                statusCode = ResourceStatusCode.Warning;
                logText = LogText(location.WarningMessage, $"{warningFileCount} file(s) in the specified folder have surpassed the warning threshold time limit of {TimeSpan.Parse(location.WarningTimeSpan).ToReadableString()}");
            }

            if (location.CountEvaluationEnabled)
            {
                if (statusCode != ResourceStatusCode.Error && totalFileCount > location.ErrorCount)
                {
                    statusCode = ResourceStatusCode.Error;
                    logText = LogText(location.ErrorMessage, $"There are {totalFileCount} files in the specified folder, more than the error threshold count of {location.ErrorCount}");
                }
                else if (statusCode == ResourceStatusCode.Success && totalFileCount > location.WarningCount)
                {
                    statusCode = ResourceStatusCode.Warning;
                    logText = LogText(location.WarningMessage, $"There are {totalFileCount} files in the specified folder, more than the warning threshold count of {location.WarningCount}");
                }
            }

            return statusCode;
        }

        private static string LogText(string message, string text) =>
            string.IsNullOrWhiteSpace(message) ? text : message + "\r\n" + text;

        public static bool RegExMatchOnFolderName(string dir, ExcludeChildFolderRegEx exclude) =>
            Regex.IsMatch(dir, exclude.Expression, exclude.IgnoreCase ? RegexOptions.IgnoreCase : RegexOptions.None);

        /// <summary>
        /// Scheduling counts only when it is enabled and has at least one interval.
        /// </summary>
        public static bool IsSchedulingActive(BaseLocationConfiguration location) =>
            location.SchedulingEnabled && location.SchedulingIntervals != null && location.SchedulingIntervals.Count > 0;

        /// <summary>
        /// True when one interval covers now: a single range runs from its Start day and time to
        /// its End day and time (Friday 18:00 to Monday 06:00 wraps the weekend); multiple days
        /// apply the Start to End time window on each selected day. Bounds are inclusive.
        /// </summary>
        public static bool IsScheduledNow(BaseLocationConfiguration location, DateTime now)
        {
            foreach (var interval in location.SchedulingIntervals.OrderBy(i => i.Start.DayOfWeek, new DayOfWeekComparer()))
            {
                if (interval.Type == ScheduleType.MultipleDays)
                {
                    if (IsSelected(interval.DaysOfWeek, now.DayOfWeek) && IsTimeBetween(now.TimeOfDay, interval.Start.Time, interval.End.Time))
                        return true;
                }
                else if (IsDayBetween(now.DayOfWeek, interval.Start.DayOfWeek, interval.End.DayOfWeek))
                {
                    var afterStart = now.DayOfWeek != interval.Start.DayOfWeek || (TimeSpan.TryParse(interval.Start.Time, out var start) && now.TimeOfDay >= start);
                    var beforeEnd = now.DayOfWeek != interval.End.DayOfWeek || (TimeSpan.TryParse(interval.End.Time, out var end) && now.TimeOfDay <= end);

                    if (afterStart && beforeEnd)
                        return true;
                }
            }

            return false;
        }

        private static bool IsDayBetween(DayOfWeek day, DayOfWeek start, DayOfWeek end) =>
            start <= end ? day >= start && day <= end : day >= start || day <= end;

        private static bool IsTimeBetween(TimeSpan time, string start, string end) =>
            TimeSpan.TryParse(start, out var from) && TimeSpan.TryParse(end, out var to) && from <= time && time <= to;

        private static bool IsSelected(DaysOfWeek days, DayOfWeek day)
        {
            if (days == null)
                return false;

            switch (day)
            {
                case DayOfWeek.Monday: return days.Monday;
                case DayOfWeek.Tuesday: return days.Tuesday;
                case DayOfWeek.Wednesday: return days.Wednesday;
                case DayOfWeek.Thursday: return days.Thursday;
                case DayOfWeek.Friday: return days.Friday;
                case DayOfWeek.Saturday: return days.Saturday;
                default: return days.Sunday;
            }
        }
    }
}
