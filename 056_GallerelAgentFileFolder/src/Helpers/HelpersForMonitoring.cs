using Microsoft.Extensions.Logging;
using Gallerel.Agent.FileFolder.Extensions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using System.Text.RegularExpressions;
using Gallerel.Agent.FileFolder.Settings.Configurations;

namespace Gallerel.Agent.FileFolder.Helpers
{
    /// <summary>
    /// DayOfWeekComparer.
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IComparer&lt;System.DayOfWeek&gt;" />
    public class DayOfWeekComparer : IComparer<DayOfWeek>
    {
        /// <summary>
        /// Compares two objects and returns a value indicating whether one is less than, equal to, or greater than the other.
        /// </summary>
        /// <param name="x">The first object to compare.</param>
        /// <param name="y">The second object to compare.</param>
        /// <returns>A signed integer that indicates the relative values of x and y, as shown in the following table.<list type="table"><listheader><term> Value</term><description> Meaning</description></listheader><item><term> Less than zero</term><description> x is less than y.</description></item><item><term> Zero</term><description> x equals y.</description></item><item><term> Greater than zero</term><description> x is greater than y.</description></item></list></returns>
        public int Compare(DayOfWeek x, DayOfWeek y)
        {
            // The enum puts Sunday first at 0; comparing the mapped values puts it last instead,
            // giving the week order Monday 1 through Sunday 7. IsScheduledNow uses this comparer
            // to sort intervals across the week.
            return ModifyDayOfWeek(x).CompareTo(ModifyDayOfWeek(y));
        }
        /// <summary>
        /// Modifies the day of week.
        /// </summary>
        /// <param name="x">The value.</param>
        /// <returns>System.Int32.</returns>
        private static int ModifyDayOfWeek(DayOfWeek x)
        {
            // Only Sunday is remapped, to 7. Monday to Saturday keep their enum values 1 to 6, so
            // the order of weekdays is unchanged.
            if(x == DayOfWeek.Sunday)
            {
                return 7;
            }

            return (int)x;
        }
    }

    /// <summary>
    /// Resolves and validates configured monitoring culture names.
    /// </summary>
    internal static class DisplayCultureHelper
    {
        /// <summary>
        /// A null, empty or whitespace setting means the current culture. An unknown culture name
        /// is logged as a warning and also falls back, so an invalid setting does not throw to the
        /// caller.
        /// </summary>
        public static System.Globalization.CultureInfo Resolve(string? configuredCulture, ILogger logger)
        {
            if (string.IsNullOrWhiteSpace(configuredCulture))
            {
                return System.Globalization.CultureInfo.CurrentCulture;
            }

            try
            {
                // GetCultureInfo returns a cached read-only instance, so the returned culture
                // cannot be modified by the caller.
                return System.Globalization.CultureInfo.GetCultureInfo(configuredCulture);
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                logger.LogWarning(
                    "Configured monitoring culture '{ConfiguredCulture}' is invalid. Falling back to current culture '{CurrentCulture}'.",
                    configuredCulture,
                    System.Globalization.CultureInfo.CurrentCulture.Name);

                return System.Globalization.CultureInfo.CurrentCulture;
            }
        }
    }

    /// <summary>
    /// FileDisplayHelper.
    /// </summary>
    public static class FileDisplayHelper
    {
        /// <summary>
        /// Formats the size of the file.
        /// </summary>
        /// <param name="bytes">The bytes.</param>
        /// <returns>System.String.</returns>
        public static string FormatFileSize(this long bytes) {
            // Each suffix is the next power of 1024, and the index is that exponent. A long tops
            // out near 8 EB, so EB is the largest unit ever reached.
            string[] suffix = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };

            // Zero has to be handled first: Math.Log(0) is negative infinity, which cannot become
            // a valid array index.
            if (bytes == 0) {
                return "0"+ suffix[0];
            }

            // The magnitude is formatted and the sign put back afterwards, so -2048 gives "-2KB".
            var size = Math.Abs(bytes);
            // For 1536 bytes the base-1024 log is about 1.06, so place is 1 and the result is 1.5
            // followed by "KB". For 1000 bytes place is 0, giving "1000B".
            var place = System.Convert.ToInt32(Math.Floor(Math.Log(size, 1024)));
            var num = Math.Round(size / Math.Pow(1024, place), 1);
            // The number is turned into text by string concatenation, so the decimal separator
            // follows the current culture.
            return (Math.Sign(bytes) * num) + suffix[place];
        }

        /// <summary>
        /// Formats the duration.
        /// </summary>
        /// <param name="fileTime">The file time.</param>
        /// <param name="timeProvider">The time provider.</param>
        /// <returns>System.String.</returns>
        public static string FormatDuration(this DateTimeOffset fileTime, TimeProvider timeProvider)
        {
            // Age is measured in UTC against the supplied clock. DateTimeOffset subtraction
            // compares instants, so the offset of fileTime does not matter. A file time in the
            // future gives a negative span.
            var now = timeProvider.GetUtcNow();
            var diff = now - fileTime;

            return diff.ToReadableString();
        }
        /// <summary>
        /// Gets the status icon.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>System.String.</returns>
        public static string GetStatusIcon(this ResourceStatusCodeDto statusCode)
        {
            // Unavailable gets an icon with no colour class. Any value not listed gets no icon at
            // all.
            switch (statusCode)
            {
                case ResourceStatusCodeDto.Success:
                    return "fa-check text-success";
                case ResourceStatusCodeDto.Warning:
                    return "fa-exclamation-triangle text-warning";
                case ResourceStatusCodeDto.Error:
                    return "fa-times-circle text-danger";
                case ResourceStatusCodeDto.Unavailable:
                    return "fa-times-circle";
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Gets the status state.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>System.String.</returns>
        public static string GetStatusState(this ResourceStatusCodeDto statusCode)
        {
            // Success deliberately yields an empty string rather than a label. Values not listed
            // fall back to their enum name.
            switch (statusCode)
            {
                case ResourceStatusCodeDto.Success:
                    return string.Empty;
                case ResourceStatusCodeDto.Warning:
                    return "Warning";
                case ResourceStatusCodeDto.Error:
                    return "Error";
                case ResourceStatusCodeDto.Unavailable:
                    return "Unavailable";
                default:
                    return statusCode.ToString();
            }
        }
    }

    /// <summary>
    /// FilterHelper.
    /// </summary>
    public static class FilterHelper
    {
        /// <summary>
        /// Ignores the file.
        /// </summary>
        /// <param name="baseLocation">The monitoring configuration base location.</param>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="sizeInBytes">The size in bytes.</param>
        /// <returns><c>true</c> if the file should be ignored; <c>false</c> otherwise.</returns>
        public static bool IgnoreFile(BaseLocationConfiguration baseLocation, String fileName, long sizeInBytes)
        {
            // The filter is a regular expression matched case-insensitively with
            // IgnorePatternWhitespace, so unescaped spaces in the pattern are ignored and an
            // unescaped '#' starts a comment. The pattern may match anywhere in the name unless
            // anchored. A blank filter keeps every file, and an invalid pattern makes
            // Regex.IsMatch throw ArgumentException.
            if (!string.IsNullOrWhiteSpace(baseLocation.Filter) &&
                !Regex.IsMatch(fileName, baseLocation.Filter, RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace))
            {
                return true;
            }

            // The size filter applies only when enabled. When Max is at least Min, only sizes in
            // [Min, Max] are kept, bounds included. When Max is below Min, the pair marks a gap to
            // drop instead.
            if (baseLocation.FilterSizeEnabled)
            {
                // In the gap case, with Min 1000 and Max 100, files of 101 to 999 bytes are
                // ignored. Files of 100 bytes, 1000 bytes and any other size are kept.
                if (baseLocation.FilterSizeMax < baseLocation.FilterSizeMin)
                {
                    // Exclude
                    if (baseLocation.FilterSizeMax < sizeInBytes && sizeInBytes < baseLocation.FilterSizeMin)
                    {
                        return true;
                    }
                }
                else
                {
                    // Include only that value OR fits this range.
                    if (sizeInBytes < baseLocation.FilterSizeMin || baseLocation.FilterSizeMax < sizeInBytes)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Evaluates the specified monitoring configuration location using file metrics.
        /// </summary>
        /// <param name="location">The monitoring configuration location.</param>
        /// <param name="totalFileCount">The total file count.</param>
        /// <param name="errorFileCount">The error file count.</param>
        /// <param name="warningFileCount">The warning file count.</param>
        /// <param name="logText">The status message to protocol.</param>
        /// <returns>The status code.</returns>
        internal static ResourceStatusCodeDto Evaluate(BaseLocationConfiguration location, int totalFileCount, int errorFileCount, int warningFileCount, out string logText)
        {
            // Age thresholds are checked first, and an error outranks a warning. Count thresholds
            // can then only raise the status, never lower it. logText always ends up as the text
            // for the final status, and a null success message becomes empty.
            ResourceStatusCodeDto statusCode = ResourceStatusCodeDto.Success;
            logText = location.SuccessMessage ?? string.Empty;

            if (errorFileCount > 0)
            {
                statusCode = ResourceStatusCodeDto.Error;
                // TimeSpan.Parse runs only when error files exist. It throws FormatException if
                // ErrorTimeSpan is not a valid span, and the same holds for WarningTimeSpan below.
                logText = GetLogText(location.ErrorMessage, $"Files in the specified folder have surpassed the error threshold time limit of {TimeSpan.Parse(location.ErrorTimeSpan).ToReadableString()}");
            }
            else if (warningFileCount > 0)
            {
                statusCode = ResourceStatusCodeDto.Warning;
                logText = GetLogText(location.WarningMessage, $"Files in the specified folder have surpassed the warning threshold time limit of {TimeSpan.Parse(location.WarningTimeSpan).ToReadableString()}");
            }

            // Counts use a strict comparison: with ErrorCount 10, ten files pass and eleven are an
            // error. A count error replaces an age warning and its text. A count warning applies
            // only when the status is still Success, so an age error keeps its message.
            if (location.CountEvaluationEnabled == true)
            {
                if (statusCode != ResourceStatusCodeDto.Error && totalFileCount > location.ErrorCount)
                {
                    statusCode = ResourceStatusCodeDto.Error;
                    logText = GetLogText(location.ErrorMessage, $"There are more files in the specified folder than the error threshold count of {location.ErrorCount}");
                }
                else if (statusCode == ResourceStatusCodeDto.Success && totalFileCount > location.WarningCount)
                {
                    statusCode = ResourceStatusCodeDto.Warning;
                    logText = GetLogText(location.WarningMessage, $"There are more files in the specified folder than the warning threshold count of {location.WarningCount}");
                }
            }

            return statusCode;
        }

        /// <summary>
        /// A custom message goes on its own line, separated by CRLF, ahead of the generated text. A
        /// null or blank message leaves only the generated text.
        /// </summary>
        private static string GetLogText(string? prefix, string defaultLogText)
        {
            return string.IsNullOrWhiteSpace(prefix) ? defaultLogText : prefix + "\r\n" + defaultLogText;
        }
        /// <summary>
        /// Regulars the expression match on folder name.
        /// </summary>
        /// <param name="dir">The dir.</param>
        /// <param name="exclude">The exclude.</param>
        /// <returns><c>true</c> if the folder name matches the expression, <c>false</c> otherwise.</returns>
        public static bool RegExMatchOnFolderName(string dir, ExcludeChildFolderRegEx exclude)
        {
            // Returns true when the folder path matches the exclusion expression. Case is ignored
            // only when IgnoreCase is set. The expression can match anywhere in dir unless it is
            // anchored.
            bool ignore = false;

            var options = RegexOptions.None;

            if (exclude.IgnoreCase)
            {
                options = RegexOptions.IgnoreCase;
            }

            if (Regex.IsMatch(dir, exclude.Expression, options))
            {
                ignore = true;
            }

            return ignore;
        }

        /// <summary>
        /// Determines whether SchedulingEnabled is true with SchedulingIntervals.
        /// </summary>
        /// <param name="locationConfiguration">The monitoring location configuration.</param>
        /// <returns><c>true</c> if scheduling is enabled and intervals exist, otherwise <c>false</c>.</returns>
        public static bool IsSchedulingActive(this BaseLocationConfiguration locationConfiguration)
        {
            // A null or empty interval list counts as inactive even when SchedulingEnabled is
            // true. IsScheduledNow reads SchedulingIntervals without a null check, so it throws on
            // a null list.
            return locationConfiguration.SchedulingEnabled && locationConfiguration.SchedulingIntervals != null && locationConfiguration.SchedulingIntervals.Count > 0;
        }

        /// <summary>
        /// Determines whether [is scheduled now] [the specified location configuration].
        /// </summary>
        /// <param name="locationConfiguration">The location configuration.</param>
        /// <returns><c>true</c> if [is scheduled now] [the specified location configuration]; otherwise, <c>false</c>.</returns>
        public static bool IsScheduledNow(this BaseLocationConfiguration locationConfiguration)
        {
            // DateTime.Now is local time, so schedule days and times are compared against the
            // machine's local clock.
            var now = DateTime.Now;
            return IsScheduledNow(locationConfiguration, now);
        }

        /// <summary>
        /// Determines whether [is scheduled now] [the specified location configuration].
        /// </summary>
        /// <param name="locationConfiguration">The location configuration.</param>
        /// <param name="now">The current time to use for scheduling evaluation.</param>
        /// <returns><c>true</c> if [is scheduled now] [the specified location configuration]; otherwise, <c>false</c>.</returns>
        public static bool IsScheduledNow(this BaseLocationConfiguration locationConfiguration, DateTime now)
        {
            var isMonitoringTimeOfTheDay = false;
            var isMonitoringAllowed = false;

            // The loop stops at the first interval that allows monitoring, so the result does not
            // depend on this order. Here TimeSpan.Parse throws on a start time it cannot parse,
            // even though the later checks use TryParse.
            var sortedSchedulingIntervals = locationConfiguration.SchedulingIntervals
                 .OrderBy(t => t.Start.DayOfWeek, new DayOfWeekComparer())
                 .ThenBy(t => TimeSpan.Parse(t.Start.Time))
                 .ToList();

            foreach (var schedulingInterval in sortedSchedulingIntervals)
            {
                // A SingleDay interval is one continuous span from the Start day and time to the
                // End day and time, which may wrap over the weekend. For example, Friday 18:00 to
                // Monday 06:00 covers all of Saturday and Sunday.
                if (schedulingInterval.Type == ScheduleType.SingleDay)
                {
                    // Is day of week (Grabbed based on Start DayOfWeek) between start and endDayOfWeek?. DayTimes are inclusive "<= x <=" {Sunday, Monday, ... , Sunday}
                    isMonitoringTimeOfTheDay = WeekDayIsBetweenInclusive(now.DayOfWeek, schedulingInterval.Start.DayOfWeek, schedulingInterval.End.DayOfWeek);

                    if (isMonitoringTimeOfTheDay)
                    {
                        // Is time between Start and end?
                        isMonitoringAllowed = CheckIfTimeOfDayIsBetween(now, schedulingInterval.Start, schedulingInterval.End);
                    }

                }
                else if (schedulingInterval.Type == ScheduleType.MultipleDays)
                {
                    // Is day of week within selected DaysOfWeek ("Monday") for an interval?
                    isMonitoringTimeOfTheDay = CheckIfDayOfWeekWithinSelectedDaysOfWeek(now.DayOfWeek, schedulingInterval.DaysOfWeek);

                    // A MultipleDays interval applies the same time window on every selected day.
                    // Only the Time parts of Start and End are used, not their days.
                    if (isMonitoringTimeOfTheDay)
                    {
                        // Is TimeOfTheDay (TimeOfTheDay.Days since this is a DATE) between Start and end DayTime?. DayTimes are inclusive "<= x <=" {Sunday, Monday, ... , Sunday} 
                        isMonitoringAllowed = CheckIfTimeOfDayWithinStartAndEndDayTime(now.TimeOfDay, schedulingInterval.Start, schedulingInterval.End);
                    }
                }

                // A non-matching interval leaves the flag false, so only an interval whose day and
                // time both match ends the loop. When no interval matches, the result is false.
                if (isMonitoringAllowed)
                {
                    break;
                }
            }

            return isMonitoringAllowed;
        }
        /// <summary>
        /// Is day of week within start and end day of week inclusive.
        /// </summary>
        /// <param name="weekday">Date to evaluate</param>
        /// <param name="inclusiveStart">Start Day of Week</param>
        /// <param name="inclusiveEnd">End Day of Week</param>
        /// <returns>True if date in "DayOfWeek" is withing start and end value (inclusive).</returns>
        public static bool WeekDayIsBetweenInclusive(System.DayOfWeek weekday, System.DayOfWeek inclusiveStart, System.DayOfWeek inclusiveEnd)
        {
            // The days are compared by enum value, Sunday 0 to Saturday 6. When Start is after End
            // the range wraps past Saturday, so Friday to Monday accepts Friday, Saturday, Sunday
            // and Monday. With Sunday as the start the range never wraps.
            if (inclusiveStart <= inclusiveEnd)
            {
                return (weekday >= inclusiveStart) && (weekday <= inclusiveEnd);
            }
            else
            {
                return (weekday >= inclusiveStart) || (weekday <= inclusiveEnd);
            }
        }

        /// <summary>
        /// Checks if the current date is within "DayOfWeek" of [daysOfWeek)].
        /// <para>This method is used to verify if a date is withing the list, for an interval with the ScheduleType.MultipleDays and Daysofweek information.</para>
        /// </summary>
        /// <param name="dayOfWeek">The day of week (Is DateTime.DayOfWeek).</param>
        /// <param name="daysOfWeek">Returns true if [is dayof week is acction interval].</param> 
        /// <returns><c>true</c> if [day is within allowance]; otherwise, <c>false</c>.</returns>
        private static bool CheckIfDayOfWeekWithinSelectedDaysOfWeek(DayOfWeek dayOfWeek, DaysOfWeek daysOfWeek)
        {
            // A null DaysOfWeek selects no day, so the interval never matches.
            if (daysOfWeek != null)
            {
                if (daysOfWeek.Monday && dayOfWeek == DayOfWeek.Monday)
                {
                    return true;
                }
                else if (daysOfWeek.Tuesday && dayOfWeek == DayOfWeek.Tuesday)
                {
                    return true;
                }
                else if (daysOfWeek.Wednesday && dayOfWeek == DayOfWeek.Wednesday)
                {
                    return true;
                }
                else if (daysOfWeek.Thursday && dayOfWeek == DayOfWeek.Thursday)
                {
                    return true;
                }
                else if (daysOfWeek.Friday && dayOfWeek == DayOfWeek.Friday)
                {
                    return true;
                }
                else if (daysOfWeek.Saturday && dayOfWeek == DayOfWeek.Saturday)
                {
                    return true;
                }
                else if (daysOfWeek.Sunday && dayOfWeek == DayOfWeek.Sunday)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks if the time of a day is between start and end DayTime.
        /// </summary>
        /// <param name="timeOfTheDay">Time of The Day.</param>
        /// <param name="start">Start DayTime.</param>
        /// <param name="end">End DayTime.</param>
        /// <returns></returns>
        private static bool CheckIfTimeOfDayWithinStartAndEndDayTime(TimeSpan timeOfTheDay, DayTime start, DayTime end)
        {
            bool isMonitoringTimeOfTheDay = false;

            // Both bounds must parse, otherwise the time counts as outside. Both bounds are
            // inclusive: a window of 08:00 to 17:00 accepts exactly 17:00:00 but not 17:00:00.5.
            if (TimeSpan.TryParse(start.Time, out TimeSpan startTimeOfTheDay) &&
                TimeSpan.TryParse(end.Time, out var endTimeOfTheDay))
            {
                if (startTimeOfTheDay <= timeOfTheDay && timeOfTheDay <= endTimeOfTheDay)
                {
                    isMonitoringTimeOfTheDay = true;
                }
            }

            return isMonitoringTimeOfTheDay;
        }

        /// <summary>
        /// Checks if the time of day evaluated with "Start" and "End" DayTime.
        /// </summary>
        /// <param name="now">The now.</param>
        /// <param name="start">The start.</param>
        /// <param name="end">The end.</param>
        /// <returns></returns>
        private static bool CheckIfTimeOfDayIsBetween(DateTime now, DayTime start, DayTime end)
        {
            // This is called only after the day is known to lie within Start to End. Days strictly
            // between them are covered in full. The Start day counts from the start time on, and
            // the End day counts up to the end time. When Start and End fall on the same day, only
            // that day's window counts.
            bool isMonitoringTimeOfTheDay = false;

            var timeOfTheDay = now.TimeOfDay;
            var dayOfWeek = now.DayOfWeek;

            // WeekDayIsBetweenInclusive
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
        /// The flag passed in is returned unchanged when the start time cannot be parsed or has not
        /// been reached yet. The only caller passes false.
        /// </summary>
        private static bool CheckIfTimeOfDayIsAfterStartTimeInclusive(DayTime start, bool isMonitoringTimeOfTheDay, TimeSpan timeOfTheDay)
        {
            if (TimeSpan.TryParse(start.Time, out var startTime) &&
                timeOfTheDay >= startTime)
            {
                isMonitoringTimeOfTheDay = true;
            }

            return isMonitoringTimeOfTheDay;
        }

        private static bool CheckIfTimeOfDayIsBeforeEndTimeInclusive(DayTime end, bool isMonitoringTimeOfTheDay, TimeSpan timeOfTheDay)
        {
            if (TimeSpan.TryParse(end.Time, out var endTimeOfTheDay) &&
                timeOfTheDay <= endTimeOfTheDay)
            {
                isMonitoringTimeOfTheDay = true;
            }

            return isMonitoringTimeOfTheDay;
        }
    }
}
