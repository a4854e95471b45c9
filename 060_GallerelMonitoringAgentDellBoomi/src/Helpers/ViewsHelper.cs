/*
 * Turns monitoring data into display text and CSS classes for the views: status icons, threshold
 * badges, formatted dates and readable schedules. Schedules arrive as cron-like string fields and
 * are parsed in a chain. GetScheduleAsString chooses between a dump of the raw fields and a
 * readable sentence, GetDefault builds the sentence, SplitTimeFromInterval reads the start time,
 * end time and step, and DaysOfWeek turns day numbers into names. Values shared along the chain
 * travel by ref, not through fields.
 */
using Gallerel.Libraries.Common.Generic;
using Gallerel.Agent.Core.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Boomi.ApiResult;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.Configuration;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Helpers
{
    public class ViewsHelper
    {
        public static string GetProcessExecutionStatusIcon(string status)
        {
            // The status is compared with the ExecutionRecordStatus member names, and a status
            // that matches none of them keeps this empty-set icon.
            var fontIcon = "fa-empty-set";

            if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.ERROR), true))
            {
                // ERROR, ABORTED and DISCARDED all get the red cross; INPROCESS, STARTED and
                // COMPLETE share the green check, and COMPLETE_WARN alone gets the warning
                // triangle.
                fontIcon = $"fa-times-circle text-danger";
            }
            else if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.ABORTED), true))
            {
                fontIcon = $"fa-times-circle text-danger";
            }
            else if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.DISCARDED), true))
            {
                fontIcon = $"fa-times-circle text-danger";
            }
            else if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.INPROCESS), true))
            {
                fontIcon = $"fa-check-circle text-success";
            }
            else if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.COMPLETE_WARN), true))
            {
                fontIcon = $"fa fa-exclamation-triangle text-success";
            }
            else if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.COMPLETE), true))
            {
                fontIcon = $"fa-check-circle text-success";
            }
            else if (Strings.Compare(status, Enum.GetName(typeof(ExecutionRecordStatus), ExecutionRecordStatus.STARTED), true))
            {
                fontIcon = $"fa-check-circle text-success";
            }

            return fontIcon;
        }

        public static string GetExecutionRecordTimeSpanStateBadge(ExecutionRecord exeRecord, ISettingsService<SettingsModel> settingsService, bool badge)
        {
            // The helper looks up the configuration entry and its error and warning limits for
            // this record; if no entry is found, the method returns an empty string.
            BoomiServiceHelper.GetTimeSpansForExecutionRecords(exeRecord, out var boomi, out var errorTimeSpan, out var warningTimeSpan, settingsService);

            if (boomi != null)
            {
                // The error limit is tested first, so a run past both limits is reported as an
                // error. The comparisons are strict, so an elapsed time equal to a limit is no
                // breach. With a 5-minute warning and a 10-minute error limit, 7 minutes gives the
                // warning result and 12 the error result.
                if (exeRecord.ExecutionElapsedTime > errorTimeSpan)
                {
                    if (badge)
                        return $"badge badge-danger";

                    return "Breached ERROR TimeSpan";
                }

                if (exeRecord.ExecutionElapsedTime > warningTimeSpan)
                {
                    if (badge)
                        return $"badge badge-warning";

                    return "Breached WARNING TimeSpan";
                }
            }

            return "";
        }

        public static BoomiMonitoring GetBoomiMonitoring(Account account, ISettingsService<SettingsModel> settingsService)
        {
            // Returns the first configured entry with the account's id, or null when none exists.
            BoomiMonitoring boomiMonitoring = settingsService.CurrentValue.Boomies.FirstOrDefault(b => b.AccountId == account.AccountId);

            return boomiMonitoring;
        }

        public static string FormattedLocalDateTime(DateTimeOffset dateTimeOffset, ISettingsService<SettingsModel> settingsService)
        {
            // LocalDateTime moves the instant into the server's local time zone before it is
            // formatted with the configured culture.
            return Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(dateTimeOffset.LocalDateTime, settingsService.CurrentValue.CultureInfo);
        }

        public static string FormattedUtcDateTime(DateTimeOffset dateTimeOffset, ISettingsService<SettingsModel> settingsService)
        {
            // The offset value is passed on unchanged, with no conversion to local time.
            return Gallerel.Libraries.Common.Generic.DateTimes.ToFormattedDateTime(dateTimeOffset, settingsService.CurrentValue.CultureInfo);
        }

        public static string GetScheduleAsString(Schedule schedule)
        {
            string startAndEndHours = string.Empty;
            string startAndEndMinutes = string.Empty;
            string startHour = string.Empty;
            string endHour = string.Empty;
            string endMinute = string.Empty;
            string type = $"minutes(s)";
            string daysOfWeek = string.Empty;

            List <string> days = new List<string>();

            string scheduleText = $"";
            
            string interval =string.Empty;

            TimeSpan startTime;
            TimeSpan endTime;

            bool taskAdvanced = false;

            var splittedDaysOfMonth = schedule.DaysOfMonth.Split(@"/");
            
            if (splittedDaysOfMonth.Count() == 1)
            {
                var haveDayOfMonth = splittedDaysOfMonth[0];

                if(int.TryParse(haveDayOfMonth,out var result))
                {
                    if(result >= 1 && result <= 31)
                    {
                        taskAdvanced = true;
                    }
                }
            }
            
            // Only schedules that repeat in every year and every month get the readable sentence;
            // any limit on months or years falls back to listing every raw field.
            if (schedule.Years == "*" && schedule.Months == "*" )
            {
                if (taskAdvanced)
                {
                    scheduleText = $"Type: (Advanced) , Minutes: ({schedule.Minutes}), Hours: ({schedule.Hours}), Days of Week:({schedule.DaysOfWeek}), Days of Month: ({schedule.DaysOfMonth}), Months: ({schedule.Months}), Years: ({schedule.Years})";
                }
                else
                {
                    GetDefault(schedule, ref scheduleText, ref interval, ref startAndEndHours, ref endHour, ref startAndEndMinutes, ref type, ref daysOfWeek, days, out startTime, out endTime, splittedDaysOfMonth);
                }
            }
            else
            {
                scheduleText = $"Type: (Advanced) , Minutes: ({schedule.Minutes}), Hours: ({schedule.Hours}), Days of Week:({schedule.DaysOfWeek}), Days of Month: ({schedule.DaysOfMonth}), Months: ({schedule.Months}), Years: ({schedule.Years})";
            }

            return scheduleText;
        }

        private static void GetDefault(Schedule schedule, ref string scheduleText, ref string interval, ref string startAndEndHours, ref string endHour, ref string startAndEndMinutes, ref string type, ref string daysOfWeek, List<string> days, out TimeSpan startTime, out TimeSpan endTime, string[] splittedDaysOfMonth)
        {
            // A "/" step in Hours makes the schedule hourly; otherwise the type stays minutes.
            var splitHoursInterval = schedule.Hours.Split(@"/");
            var splitMinutesInterval = schedule.Minutes.Split(@"/");
            bool hourType = false;
            if (splitHoursInterval.Count() > 1)
            {
                hourType = true;
                type = "hour(s)";
            }

            // This must run before the end-hour test below, because it is what fills endHour from
            // an hour range.
            SplitTimeFromInterval(ref interval, ref startAndEndHours, ref endHour, ref startAndEndMinutes, splitHoursInterval, splitMinutesInterval, hourType, out startTime, out endTime);

            if (string.IsNullOrEmpty(endHour))
            {
                type = "day(s)";

                if (splittedDaysOfMonth.Count() > 1)
                {
                    interval = splittedDaysOfMonth[1];
                }

                scheduleText = $"{startTime} every {interval} {type}";

                return;
            }
            DaysOfWeek(schedule, ref daysOfWeek, days, out int count);

            // Hours "8-17", Minutes "0-59/15" and Days of Week "2,3,4,5,6" give "08:00:00 to
            // 17:59:00 every 15 minutes(s) on 5 of 7 days (Monday, Tuesday, Wednesday, Thursday,
            // Friday)".
            scheduleText = $"{startTime} to {endTime} every {interval} {type} on {count} of 7 days ({daysOfWeek})";
        }

        private static void DaysOfWeek(Schedule schedule, ref string daysOfWeek, List<string> days, out int count)
        {
            count = 0;
            daysOfWeek = schedule.DaysOfWeek;

            // A blank field leaves the count at zero and keeps the raw value.
            if (!string.IsNullOrWhiteSpace(daysOfWeek))
            {
                // A "*" stands for all seven days; any other value must be a comma-separated list
                // of numbers, because int.Parse throws on anything else.
                var splitedDaysOfWeek = daysOfWeek.Trim() == "*" ? new[] { "1", "2", "3", "4", "5", "6", "7" } : daysOfWeek.Split(',');

                if (splitedDaysOfWeek != null && splitedDaysOfWeek.Length > 0)
                {
                    foreach (var dayNumber in splitedDaysOfWeek)
                    {
                        var dayNumberInt = int.Parse(dayNumber);
                        // Day numbers start at 1 for Sunday and are shifted to the 0-based
                        // DayOfWeek enum, so 2 becomes Monday.
                        var dayName = Enum.GetName(typeof(DayOfWeek), dayNumberInt - 1);
                        days.Add(dayName);
                    }
                }
                // The count is taken from the caller's list, which this method appends to, so the
                // list must arrive empty for the count to be right.
                count = days.Count();
                daysOfWeek = string.Join(", ", days.Select(p => p));
            }
        }

        private static void SplitTimeFromInterval(ref string interval, ref string startAndEndHours, ref string endHour, ref string startAndEndMinutes, string[] splitHoursInterval, string[] splitMinutesInterval, bool hourType, out TimeSpan startTime, out TimeSpan endTime)
        {
            string startStrMinute = string.Empty;
            string endStrMinute = string.Empty;
            string startStrHour = string.Empty;
            // Only the part before any "/" is read as a range: "8-17" gives a start hour of 8 and
            // an end hour of "17", while a bare "8" leaves endHour untouched.
            startAndEndHours = splitHoursInterval[0];
            var splitStartAndEndHours = startAndEndHours.Split(@"-");
            startStrHour = splitStartAndEndHours[0];
            if(splitStartAndEndHours.Count() > 1)
            {
                endHour = splitStartAndEndHours[1];
            }
            startAndEndMinutes = splitMinutesInterval[0];
            var splitStartAndEndMinutes = startAndEndMinutes.Split(@"-");
            startStrMinute = splitStartAndEndMinutes[0];
            if(splitStartAndEndMinutes.Count() > 1)
            {
                endStrMinute = splitStartAndEndMinutes[1];
            }
            // Parts that don't parse, such as "*" or a missing end, become 0, so "*" hours start
            // at 00:00:00.
            int.TryParse(startStrHour, out var resultHourStart);
            int.TryParse(startStrMinute, out var resultMinuteStart);
            int.TryParse(endHour, out var resultHourEnd);
            int.TryParse(endStrMinute, out var resultMinuteEnd);
            startTime = new TimeSpan(resultHourStart, resultMinuteStart, 00);
            endTime = new TimeSpan(resultHourEnd, resultMinuteEnd, 00);

            if (hourType)
            {
                interval = splitHoursInterval[1];
            }
            else
            {
                if (!string.IsNullOrEmpty(endHour) && splitMinutesInterval.Length > 1)
                {
                    interval = splitMinutesInterval[1];
                }
            }
        }

        internal static string FormattedDateTimeOffset(DateTimeOffset value)
        {
            // The pattern drops the offset and fractional seconds, so the clock time shown is in
            // the value's own offset.
            return value.ToString($"yyyy-MM-ddTHH:mm:ss");
        }
    }
}
