/*
 * Turns Boomi status strings, timestamps and schedules into display text and icon class names. A
 * status maps to a CSS icon class. Timestamps are formatted with the invariant culture, so the
 * output does not vary with the server locale. GetScheduleAsString either dumps every schedule
 * field or builds a readable summary through GetDefaultScheduleString, which calls
 * GetDaysOfWeekInfo for the weekday list. No state is shared between calls.
 */
using System;
using System.Collections.Generic;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Settings;

namespace Gallerel.Agent.Boomi.Helpers;

public static class ViewsHelper
{
    /// <summary>
    /// Get icon for process execution status.
    /// </summary>
    public static string GetProcessExecutionStatusIcon(string status)
    {
        if (string.IsNullOrEmpty(status))
        {
            return "fa-empty-set";
        }

        // The comparison ignores case because the status is upper-cased first. Any status not
        // listed falls back to the same class as a null or empty one.
        return status.ToUpperInvariant() switch
        {
            "ERROR" => "fa-times-circle text-danger",
            "ABORTED" => "fa-times-circle text-danger",
            "DISCARDED" => "fa-times-circle text-danger",
            "INPROCESS" => "fa-check-circle text-success",
            "COMPLETE_WARN" => "fa fa-exclamation-triangle text-success",
            "COMPLETE" => "fa-check-circle text-success",
            "STARTED" => "fa-check-circle text-success",
            "SUCCESS" => "fa-check-circle text-success",
            _ => "fa-empty-set"
        };
    }

    /// <summary>
    /// Format timestamp from local time.
    /// </summary>
    public static string FormattedLocalDateTime(DateTimeOffset dateTimeOffset, AgentSettingsModel settingsModel = null)
    {
        // The instant is converted to the host machine's local time zone first, so the same value
        // prints differently on hosts in different zones.
        return dateTimeOffset.LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Format timestamp from UTC time.
    /// </summary>
    public static string FormattedUtcDateTime(DateTimeOffset dateTimeOffset, AgentSettingsModel settingsModel = null)
    {
        // The instant is converted to UTC before formatting, and a literal " UTC" suffix is added
        // so readers can tell it apart from the local-time form.
        return dateTimeOffset.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + " UTC";
    }

    /// <summary>
    /// Format timestamp from DateTime to ISO-8601.
    /// </summary>
    public static string FormattedDateTimeOffset(DateTimeOffset value)
    {
        // The T is copied into the text as is and the offset is dropped, so the result shows the
        // value's own clock time with no zone.
        return value.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Returns the full field dump unless months and years are both "*" and daysOfMonth is not a
    /// single number from 1 to 31; only then is the summary form built.
    /// </summary>
    public static string GetScheduleAsString(Schedule schedule)
    {
        if (schedule == null)
        {
            return "No schedule";
        }

        var returnValue = string.Empty;

        var splittedDaysOfMonth = (schedule.DaysOfMonth ?? "*").Split("/");

        var isDaily = false;

        if (splittedDaysOfMonth.Length == 1 && int.TryParse(splittedDaysOfMonth[0], out int dayOfMonth) && dayOfMonth >= 1 && dayOfMonth <= 31)
        {
            isDaily = true;
        }

        if (schedule.Years == "*" && schedule.Months == "*")
        {
            if (isDaily)
            {
                returnValue = $"Type: (Advanced) , Minutes: ({schedule.Minutes}), Hours: ({schedule.Hours}), Days of Week:({schedule.DaysOfWeek}), Days of Month: ({schedule.DaysOfMonth}), Months: ({schedule.Months}), Years: ({schedule.Years})";
            }
            else
            {
                returnValue = GetDefaultScheduleString(schedule, splittedDaysOfMonth);
            }
        }
        else
        {
            returnValue = $"Type: (Advanced) , Minutes: ({schedule.Minutes}), Hours: ({schedule.Hours}), Days of Week:({schedule.DaysOfWeek}), Days of Month: ({schedule.DaysOfMonth}), Months: ({schedule.Months}), Years: ({schedule.Years})";
        }

        return returnValue;
    }

    private static string GetDefaultScheduleString(Schedule schedule, string[] splittedDaysOfMonth)
    {
        var splittedHours = (schedule.Hours ?? "0").Split("/");

        var splittedMinutes = (schedule.Minutes ?? "0").Split("/");

        // The unit depends on whether hours has a step part. A minutes step with no hours step
        // keeps "minutes(s)".
        var hoursOrMinutes = splittedHours.Length > 1 ? "hour(s)" : "minutes(s)";

        var hours = splittedHours[0];

        var splittedHoursInterval = hours.Split("-");

        var fromhours = splittedHoursInterval[0];

        var toHours = splittedHoursInterval.Length > 1 ? splittedHoursInterval[1] : string.Empty;

        var minutes = splittedMinutes[0];

        var splittedMinutesInterval = minutes.Split("-");

        var fromMinutes = splittedMinutesInterval[0];

        // The parse results are discarded, so a non-numeric part such as "*" becomes 0.
        _ = int.TryParse(fromhours, out var fromHoursValue);

        _ = int.TryParse(fromMinutes, out var fromMinutesValue);

        _ = int.TryParse(toHours, out var toHoursValue);

        _ = int.TryParse(splittedMinutesInterval.Length > 1 ? splittedMinutesInterval[1] : "0", out var endMinutesValue);

        var fromTimeSpan = new TimeSpan(fromHoursValue, fromMinutesValue, 0);

        var toTimeSpan = new TimeSpan(toHoursValue, endMinutesValue, 0);

        string atEverySpan;

        // Day(s)
        if (string.IsNullOrEmpty(toHours))
        {
            hoursOrMinutes = "day(s)";

            atEverySpan = splittedDaysOfMonth.Length > 1 ? splittedDaysOfMonth[1] : "1";

            return $"{fromTimeSpan} every {atEverySpan} {hoursOrMinutes}";
        }

        // The interval comes from the hours step first, then the minutes step, and otherwise
        // defaults to 1. For example, hours "8-17/2", minutes "0" and daysOfWeek "2,3,4,5,6" give
        // "08:00:00 to 17:00:00 every 2 hour(s) on 5 of 7 days (Monday, Tuesday, Wednesday,
        // Thursday, Friday)".
        atEverySpan = splittedHours.Length > 1 ? splittedHours[1] : splittedMinutes.Length > 1 ? splittedMinutes[1] : "1";

        var (itemsCount, daysOfWeekString) = GetDaysOfWeekInfo(schedule.DaysOfWeek);

        return $"{fromTimeSpan} to {toTimeSpan} every {atEverySpan} {hoursOrMinutes} on {itemsCount} of 7 days ({daysOfWeekString})";
    }

    /// <summary>
    /// Counts and names the weekdays in a comma-separated list. Blank input gives a count of 0 and
    /// an empty string.
    /// </summary>
    private static (int itemCount, string daysOfWeekString) GetDaysOfWeekInfo(string daysOfWeekValue)
    {
        if (string.IsNullOrWhiteSpace(daysOfWeekValue))
        {
            return (itemCount: 0, daysOfWeekString: string.Empty);
        }

        var daysOfWeek = new List<string>();

        var splittedDaysOfWeek = daysOfWeekValue.Split(',');

        // Only a list with at least two entries is read. A single value such as "3" yields a count
        // of 0.
        if (splittedDaysOfWeek.Length > 1)
        {
            foreach (var day in splittedDaysOfWeek)
            {
                // Day numbers run from 1 to 7 starting at Sunday, because 1 maps to DayOfWeek
                // value 0. Entries that are out of range or not numeric are skipped.
                if (int.TryParse(day.Trim(), out var dayNumber) && dayNumber >= 1 && dayNumber <= 7)
                {
                    var dayOfWeekName = Enum.GetName(typeof(DayOfWeek), dayNumber - 1) ?? day;
                    daysOfWeek.Add(dayOfWeekName);
                }
            }
        }

        return (itemCount: daysOfWeek.Count, daysOfWeekString: string.Join(", ", daysOfWeek));
    }
}
