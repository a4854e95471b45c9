/*
 * Turns DurationStatistic snapshots into DurationStatisticViewModel rows for display, and tests
 * them against a time threshold. Every duration and run field is filled only when the statistic
 * was measured and is an empty string otherwise. The clear-time fields are filled only when a
 * clear time is supplied for that statistic's name. The tooltip text and the icon markup are built
 * from the same four scheduling flags in the same order, so each icon corresponds to one line of
 * the title.
 */
using Gallerel.Agent.NonEvents.Models;
using Gallerel.Libraries.Common.Generic;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Agent.NonEvents.Extensions
{
    /// <summary>
    /// Convenience helpers for projecting <see cref="DurationStatistic"/>
    /// snapshots onto UI view models and applying threshold logic.
    /// </summary>
    public static class DurationStatisticExtensions
    {
        /// <summary>
        /// Sentinel meaning "never cleared"; ToViewModel maps a null clear time to it and then
        /// emits empty clear fields.
        /// </summary>
        private static readonly DateTime NeverRan = DateTime.MinValue.ToUniversalTime();

        /// <summary>
        /// The multiply is done in long, so a large seconds value cannot overflow int. Unmeasured
        /// statistics are skipped, and an empty sequence gives false. Example: 30 seconds becomes
        /// 30000 ms, so a MaxDuration of 30001 counts and 30000 does not.
        /// </summary>
        public static bool AnySlowerThan(this IEnumerable<DurationStatistic> statistics, int thresholdSeconds) {
            var thresholdMs = thresholdSeconds * 1000L;
            return statistics.Any(statistic => statistic.Measured && statistic.MaxDuration > thresholdMs);
        }

        /// <summary>
        /// FriendlyDuration turns MaxDuration, in milliseconds, into a TimeSpan, passes it through
        /// TimeSpans.Floor with argument 1, and then formats it as readable text. LastRun uses the
        /// "u" sortable pattern, while LastRunUTC uses the default ToString form.
        /// </summary>
        public static Gallerel.Agent.NonEvents.Models.ViewModels.DurationStatisticViewModel ToViewModel(this DurationStatistic statistic, DateTimeOffset? clearedAt) {
            var clearedAtUtc = clearedAt?.UtcDateTime ?? NeverRan;
            return new Gallerel.Agent.NonEvents.Models.ViewModels.DurationStatisticViewModel {
                Name = statistic.Name,
                LastDuration = statistic.Measured ? statistic.LastDuration.ToString(System.Globalization.CultureInfo.InvariantCulture) : string.Empty,
                MaxDurationTitle = statistic.Measured ? $"{statistic.MaxDuration} (ms)" : string.Empty,
                LastRunTitle = BuildLastRunTitle(statistic),
                ScheduleIcon = BuildScheduleIcon(statistic),
                LastRun = statistic.Measured ? statistic.LastRunAt.ToString("u") : string.Empty,
                LastRunUTC = statistic.Measured ? statistic.LastRunAt.ToString() : string.Empty,
                LastClearDateTime = clearedAtUtc == NeverRan ? string.Empty : clearedAtUtc.ToString("u"),
                LastClearDateTimeUTC = clearedAtUtc == NeverRan ? string.Empty : clearedAtUtc.ToString(),
                FriendlyDuration = statistic.Measured
                    ? TimeSpans.ToReadableString(TimeSpans.Floor(TimeSpan.FromMilliseconds(statistic.MaxDuration), 1))
                    : string.Empty,
            };
        }

        /// <summary>
        /// clearDateOf is called once per statistic with its Name, and ToList runs all of those
        /// calls immediately instead of deferring them.
        /// </summary>
        public static System.Collections.Generic.List<Gallerel.Agent.NonEvents.Models.ViewModels.DurationStatisticViewModel> ToViewModels(
            this IEnumerable<DurationStatistic> statistics,
            Func<string, DateTimeOffset?> clearDateOf) {
            return statistics.Select(statistic => statistic.ToViewModel(clearDateOf(statistic.Name))).ToList();
        }

        /// <summary>
        /// Each line ends in CRLF. Exactly one of the two schedule lines is always appended, so the
        /// result is never empty. Example: a full interval without a schedule gives two lines.
        /// </summary>
        private static string BuildLastRunTitle(DurationStatistic statistic) {
            var result = string.Empty;

            if (statistic.IsFullInterval) {
                result += "This configuration uses a Full interval.\r\n";
            }

            if (statistic.HasPartialIntervals) {
                result += "This configuration uses one or more Partial intervals.\r\n";
            }

            if (statistic.HasMonthlyIntervals) {
                result += "This configuration uses one or more Monthly intervals.\r\n";
            }

            if (statistic.HasSchedule) {
                result += "This configuration runs according to one or more schedules.\r\n";
            }
            else {
                result += "This configuration runs frequently because it does not have a schedule.\r\n";
            }

            return result;
        }

        /// <summary>
        /// Returns HTML markup, one icon element per flag, each followed by a space. As in
        /// BuildLastRunTitle, one of the final two icons is always present.
        /// </summary>
        private static string BuildScheduleIcon(DurationStatistic statistic) {
            var result = string.Empty;

            if (statistic.IsFullInterval) {
                result += @"<i class=""far fa-fw fa-arrows-left-right""></i> ";
            }

            if (statistic.HasPartialIntervals) {
                result += @"<i class=""far fa-fw fa-sliders-v""></i> ";
            }

            if (statistic.HasMonthlyIntervals) {
                result += @"<i class=""far fa-fw fa-calendar""></i> ";
            }

            if (statistic.HasSchedule) {
                result += @"<i class=""far fa-fw fa-calendar-alt""></i> ";
            }
            else {
                result += @"<i class=""far fa-fw fa-rabbit""></i> ";
            }

            return result;
        }
    }
}
