/*
 * Turns one stored job schedule into display strings for a JSON view. The constructor does all the
 * work. It first reads the frequency type to fill Frequency and Interval, calling SetActive and
 * NextRunIn for daily, weekly and monthly types. It then reads the sub-day type to fill Time, and
 * finally records the creation time in UTC. Active state, next-run text and titles are formatted
 * with the given culture and measured against the supplied now, not the clock. Enabled, its icon
 * and title, and the row class are computed from IsEnabled and NoLongerActive when they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using Humanizer.Localisation;
using Newtonsoft.Json;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.Database.Models.SQLServer;

namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    public class JobDetailsScheduleViewModel
    {
        public JobDetailsScheduleViewModel(JobScheduleDb jobSchedule, DateTime now, string cultureInfo)
        {
            var schedule = jobSchedule;

            // Only the exact value 1 counts as enabled; any other number is shown as disabled.
            this.IsEnabled = schedule.enabled == 1;

            this.Name = schedule.schedule_name;

            switch (schedule.freq_type)
            {
                case JobScheduleDbFreqType.Daily:
                    this.SetActive(schedule, now, cultureInfo);
                    this.NextRunIn(schedule.NextRunDateTime, now, cultureInfo);
                    this.Frequency = "Daily";
                    // Precision 1 with day as the largest unit keeps the text to a single
                    // day-based term; for example, freq_interval 3 gives 'Every 3 days'.
                    this.Interval = "Every " + TimeSpan.FromDays(schedule.freq_interval).Humanize(1, maxUnit: TimeUnit.Day);
                    break;
                case JobScheduleDbFreqType.Weekly:
                    this.SetActive(schedule, now, cultureInfo);
                    this.NextRunIn(schedule.NextRunDateTime, now, cultureInfo);
                    // Weekly schedules build Frequency from the recurrence factor: factor 2 gives
                    // 'Every 2 Weeks', and factor 0 or 1 gives plain 'Weekly'.
                    this.SetFrequencyRecurrenceFactor(schedule, "Weeks", "Weekly");

                    var weekInterval = new List<string>();

                    // freq_interval is read as a bit mask, and each enum member whose bit is set
                    // adds its name. If two members have bits 2 and 8, freq_interval 10 lists both
                    // names, in the ascending value order GetValues returns.
                    foreach (var w in Enum.GetValues(typeof(JobScheduleDbFreqTypeWeeklyInterval)))
                    {
                        if ((schedule.freq_interval & (int) w) > 0)
                        {
                            weekInterval.Add(Enum.GetName(typeof(JobScheduleDbFreqTypeWeeklyInterval), w));
                        }
                    }

                    // When no bit matches, Interval is left null rather than set to an empty
                    // string.
                    if (weekInterval.Count > 0)
                    {
                        this.Interval = "Weekly Schedule " + weekInterval.Aggregate((a, b) => a + ", " + b);
                    }

                    break;
                case JobScheduleDbFreqType.Monthly:
                case JobScheduleDbFreqType.Months:

                    this.SetActive(schedule, now, cultureInfo);
                    this.NextRunIn(schedule.NextRunDateTime, now, cultureInfo);
                    this.SetFrequencyRecurrenceFactor(schedule, "Months", "Monthly");

                    // Monthly uses freq_interval as the day of the month, so 15 gives 'Day 15'.
                    // The other monthly type reads it as a relative position plus a kind of day.
                    if (schedule.freq_type == JobScheduleDbFreqType.Monthly)
                    {
                        this.Interval = $"Day {schedule.freq_interval}";
                    }
                    else
                    {
                        this.Interval = "";

                        // freq_relative_interval is matched only against the single values 1, 2,
                        // 4, 8 and 16, for First through Last. Any other value leaves the prefix
                        // empty.
                        if (schedule.freq_relative_interval == 1)
                        {
                            this.Interval = "First";
                        }
                        else if (schedule.freq_relative_interval == 2)
                        {
                            this.Interval = "Second";
                        }
                        else if (schedule.freq_relative_interval == 4)
                        {
                            this.Interval = "Third";
                        }
                        else if (schedule.freq_relative_interval == 8)
                        {
                            this.Interval = "Fourth";
                        }
                        else if (schedule.freq_relative_interval == 16)
                        {
                            this.Interval = "Last";
                        }

                        // The space is added only when a prefix was chosen, so the day name never
                        // starts with a space.
                        if (this.Interval != "")
                        {
                            this.Interval += " ";
                        }

                        try
                        {
                            // freq_interval indexes this array directly: 1 to 7 are Sunday to
                            // Saturday, 8 to 10 are Day, Weekday and Weekend, and 0 adds nothing.
                            // An index outside 0 to 10 throws, the catch discards the exception,
                            // and Interval keeps only the prefix.
                            this.Interval += new[]
                                {"", "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Day", "Weekday", "Weekend"}[schedule.freq_interval];
                        }
                        catch
                        {
                            // Empty
                        }
                    }
                    break;
                case JobScheduleDbFreqType.Once:
                    // A one-time schedule counts down to its start time and skips SetActive, so
                    // Active and ActiveTitle stay null.
                    this.NextRunIn(schedule.ActiveStartDateTime, now, cultureInfo);
                    this.Frequency = "Once";
                    this.Interval = "";
                    break;
                // Startup and idle schedules get only a Frequency; Interval, the next-run text and
                // Active remain unset, though the sub-day switch below can still set Time.
                case JobScheduleDbFreqType.SQLStartup:
                    this.Frequency = "SQL Startup";
                    break;
                case JobScheduleDbFreqType.SQLIdle:
                    this.Frequency = "SQL Idle";
                    break;
            }

            // freq_subday_type decides how the time of day is shown. Value 1 shows the start time.
            // Values 2, 4 and 8 show a repeat every freq_subday_interval seconds, minutes or
            // hours. Value 3, or any other value, leaves Time unset.
            switch (schedule.freq_subday_type)
            {
                case 0x1:
                    this.Time = schedule.ActiveStartDateTime.ToFormattedTime(cultureInfo);
                    break;
                case 0x2:
                    this.Time = "Every " + TimeSpan.FromSeconds(schedule.freq_subday_interval).Humanize(1, maxUnit: TimeUnit.Second);
                    break;
                case 0x4:
                    // The maximum unit stops rollover into larger units, so 90 minutes reads
                    // 'Every 90 minutes' rather than being rounded to an hour.
                    this.Time = "Every " + TimeSpan.FromMinutes(schedule.freq_subday_interval).Humanize(1, maxUnit: TimeUnit.Minute);
                    break;
                case 0x8:
                    this.Time = "Every " + TimeSpan.FromHours(schedule.freq_subday_interval).Humanize(1, maxUnit: TimeUnit.Hour);
                    break;
                case 0x3:
                    break;
            }

            // MinValue is kept as the marker for no creation date. Any other value is converted to
            // UTC, and ToUniversalTime treats an Unspecified kind as local time.
            this.CreatedDateTime = schedule.date_created == DateTime.MinValue ? DateTime.MinValue : schedule.date_created.ToUniversalTime();
        }

        /// <summary>
        /// Sets a relative text and an exact title for a target time, and MinValue means no known
        /// time. A target before now reads as past: a run 2 hours earlier gives '2 hours ago',
        /// while a run 3 hours later gives the bare span '3 hours'.
        /// </summary>
        private void NextRunIn(DateTime run, DateTime now, string cultureInfo)
        {
            if (run == DateTime.MinValue)
            {
                this.NextRunDateTime = "-";
                this.NextRunDateTimeTitle = "Unknown";
                return;
            }

            var span = run - now;
            this.NextRunDateTime = span < TimeSpan.Zero ? span.Duration().Humanize() + " ago" : span.Humanize();
            // new DateTimeOffset(run) takes its offset from run's Kind, using the local offset for
            // Local or Unspecified values.
            this.NextRunDateTimeTitle = new DateTimeOffset(run).ToFormattedDateTime(cultureInfo);
        }

        /// <summary>
        /// Sets Active from the schedule's IsActive flag and from its active window relative to
        /// now. When IsActive is false, the two later checks run independently. If the end is past
        /// and the start is in the future, 'Soon' overwrites 'No' while NoLongerActive stays true.
        /// If neither check holds, Active stays null.
        /// </summary>
        private void SetActive(JobScheduleDb j, DateTime now, string cultureInfo)
        {
            if (j.IsActive)
            {
                this.Active = "Yes";

                var endTimeAsString = EndTimeToString(cultureInfo, j);

                this.ActiveTitle = "Active between " + j.ActiveStartDateTime.ToFormattedDateTime(cultureInfo) + " and " + endTimeAsString;

                return;
            }

            // An ended window sets NoLongerActive, which RowClass reads to dim the row.
            if (j.ActiveEndDateTime < now)
            {
                this.NoLongerActive = true;
                this.Active = "No";

                this.ActiveTitle = "Was active until " + j.ActiveEndDateTime.ToFormattedDateTime(cultureInfo);
            }

            if (j.ActiveStartDateTime > now)
            {
                var endTimeAsString = EndTimeToString(cultureInfo, j);

                this.Active = "Soon";

                this.ActiveTitle = "Will be active between " + j.ActiveStartDateTime.ToFormattedDateTime(cultureInfo) + " and " + endTimeAsString;
            }
        }

        /// <summary>
        /// Frequency reads 'Every N units' only when the recurrence factor exceeds 1; 0 and 1 both
        /// fall back to the plain name.
        /// </summary>
        private void SetFrequencyRecurrenceFactor(JobScheduleDb j, string everyInterval, string interval)
        {
            if (j.freq_recurrence_factor > 1)
            {
                this.Frequency = $"Every {j.freq_recurrence_factor} {everyInterval}";
            }
            else
            {
                this.Frequency = interval;
            }
        }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonIgnore]
        public bool IsEnabled { get; }

        [JsonProperty("enabled")]
        public string Enabled => !this.IsEnabled ? "No" : "Yes";

        [JsonProperty("enabledIcon")]
        public string EnabledIcon => !this.IsEnabled ? "far fa-times-circle text-danger" : "far fa-check-circle text-success";

        [JsonProperty("enabledTitle")]
        public string EnabledTitle => !this.IsEnabled ? "Schedule is Disabled" : "Schedule is Enabled";

        [JsonProperty("frequency")]
        public string Frequency { get; set; }

        [JsonProperty("interval")]
        public string Interval { get; set; }

        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("nextRunDateTime")]
        public string NextRunDateTime { get; set; }

        [JsonProperty("nextRunDateTimeTitle")]
        public string NextRunDateTimeTitle { get; set; }

        [JsonIgnore]
        private bool NoLongerActive { get; set; }

        /// <summary>
        /// An enabled schedule that has not expired gets an empty class; a disabled or expired one
        /// gets 'text-50'.
        /// </summary>
        [JsonProperty("rowClass")]
        public string RowClass => !NoLongerActive && this.IsEnabled ? string.Empty : "text-50";

        [JsonProperty("active")]
        public string Active { get; set; }

        [JsonProperty("activeTitle")]
        public string ActiveTitle { get; set; }

        /// <summary>
        /// Written with a literal Z because the constructor already converted the value to UTC;
        /// MinValue gives an empty string.
        /// </summary>
        [JsonProperty("created")]
        public string Created
        {
            get
            {
                if (this.CreatedDateTime == DateTime.MinValue)
                {
                    return "";
                }
                else
                {
                    return this.CreatedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");
                }
            }
        }

        [JsonProperty("createdUTC")]
        public string CreatedUTC
        {
            get
            {
                if (this.CreatedDateTime == DateTime.MinValue)
                {
                    return "";
                }
                else
                {
                    // Uses DateTime's default ToString, so the layout follows the current culture,
                    // unlike Created.
                    return $"UTC: {this.CreatedDateTime}";

                }
            }
        }

        [JsonProperty("createdDateTime")]
        public DateTime CreatedDateTime { get; set; }

        private static string EndTimeToString(string cultureInfo, JobScheduleDb j)
        {
            string endTimeAsString;

            // Any end at or after the start of year 9999 counts as open-ended and gets fixed text
            // instead of a formatted date.
            if (j.ActiveEndDateTime < new DateTime(9999, 1, 1))
            {
                endTimeAsString = j.ActiveEndDateTime.ToFormattedDateTime(cultureInfo);
            }
            else
            {
                endTimeAsString = "forever, following Gallerel into the infinity";
            }


            return endTimeAsString;
        }
    }
}
