/*
 * Turns one job schedule row into display strings for a schedule table, serialized to JSON under
 * camelCase names. The constructor reads the schedule's frequency type. For recurring types it
 * calls SetActive and NextRunIn, which fill the active-state, row-dimming and next-run fields, and
 * then it builds Frequency and Interval text from the recurrence columns. The time-of-day text and
 * the UTC creation time are filled for every frequency type. Computed properties such as Enabled,
 * EnabledIcon, RowClass and Created read IsEnabled, NoLongerActive and CreatedDateTime, so they
 * reflect whatever the constructor set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Serialization;
using Humanizer;
using Gallerel.Agent.Database.DAL;

namespace Gallerel.Agent.Database.ViewModels
{
	public class JobDetailsScheduleViewModel
	{
		[JsonPropertyName("name")]
		public string Name { get; set; }

		// Used only for backend logic to get both the Enabled icon and Enabled text.
		[JsonIgnore]
		public bool IsEnabled { get; }

		[JsonPropertyName("enabled")]
		public string Enabled => IsEnabled ? "Yes" : "No";

		[JsonPropertyName("enabledIcon")]
		public string EnabledIcon => IsEnabled ? "far fa-check-circle text-success" : "far fa-times-circle text-danger";

		[JsonPropertyName("enabledTitle")]
		public string EnabledTitle => IsEnabled ? "Schedule is Enabled" : "Schedule is Disabled";

		[JsonPropertyName("frequency")]
		public string Frequency { get; set; }

		[JsonPropertyName("interval")]
		public string Interval { get; set; }

		[JsonPropertyName("time")]
		public string Time { get; set; }

		[JsonPropertyName("nextRunDateTime")]
		public string NextRunDateTime { get; set; }

		[JsonPropertyName("nextRunDateTimeTitle")]
		public string NextRunDateTimeTitle { get; set; }

		/// <summary>
		/// Set only by SetActive when the active window has already ended, and read by RowClass, so
		/// schedule types that skip SetActive are never dimmed for this reason.
		/// </summary>
		[JsonIgnore]
		private bool NoLongerActive { get; set; }

		/// <summary>
		/// Empty for an enabled schedule still within its window; "text-50" when the schedule is
		/// disabled or its window has passed.
		/// </summary>
		[JsonPropertyName("rowClass")]
		public string RowClass => !NoLongerActive && IsEnabled ? string.Empty : "text-50";

		[JsonPropertyName("active")]
		public string Active { get; set; }

		[JsonPropertyName("activeTitle")]
		public string ActiveTitle { get; set; }

		/// <summary>
		/// DateTime.MinValue stands for no creation date and yields an empty string; otherwise the
		/// UTC value set by the constructor is printed with a literal Z.
		/// </summary>
		[JsonPropertyName("created")]
		public string Created => CreatedDateTime == DateTime.MinValue ? "" : CreatedDateTime.ToString("yyyy-MM-dd HH:mm:ss.fffZ");

		[JsonPropertyName("createdUTC")]
		public string CreatedUTC => CreatedDateTime == DateTime.MinValue ? "" : $"UTC: {CreatedDateTime}";

		[JsonPropertyName("createdDateTime")]
		public DateTime CreatedDateTime { get; set; }

		public JobDetailsScheduleViewModel(JobScheduleDb jobSchedule, DateTime now, string cultureInfo)
		{
			var j = jobSchedule;

			// Only the value 1 counts as enabled; any other value shows as disabled.
			IsEnabled = j.enabled == 1;
			Name = j.schedule_name;

			// A freq_type that matches none of the cases leaves Frequency, Interval and Active
			// null, but Time and CreatedDateTime are still filled below.
			switch ((JobScheduleDbFreqType)j.freq_type)
			{
				case JobScheduleDbFreqType.Daily:
					SetActive(j, now, cultureInfo);
					NextRunIn(j.NextRunDateTime, now, cultureInfo);

					Frequency = "Daily";
					// freq_interval is the day count, so 2 gives "Every 2 days".
					Interval = "Every " + TimeSpan.FromDays(j.freq_interval).Humanize();

					break;

				case JobScheduleDbFreqType.Weekly:

					SetActive(j, now, cultureInfo);
					NextRunIn(j.NextRunDateTime, now, cultureInfo);

					SetFrequencyRecurrenceFactor(j, "Weeks", "Weekly");
					Interval = "Weekly Schedule on " + GetWeeklyDays(j.freq_interval);

					break;

				case JobScheduleDbFreqType.Monthly:
				case JobScheduleDbFreqType.Months:

					SetActive(j, now, cultureInfo);
					NextRunIn(j.NextRunDateTime, now, cultureInfo);

					SetFrequencyRecurrenceFactor(j, "Months", "Monthly");
					// When freq_type is 16, freq_interval holds a fixed day of the month, e.g.
					// "Day 15". The other monthly type combines freq_relative_interval and
					// freq_interval, e.g. "Second Friday".
					Interval = j.freq_type == 16
					? $"Day {j.freq_interval}"
					: GetMonthlyInterval(j.freq_relative_interval, j.freq_interval);

					break;

				case JobScheduleDbFreqType.Once:

					// A one-off schedule has no recurring next run, so its start time is shown as
					// the run time. SetActive is not called here, so Active stays null.
					NextRunIn(j.ActiveStartDateTime, now, cultureInfo);
					Frequency = "Once";
					Interval = "";

					break;

				case JobScheduleDbFreqType.SQLStartup:

					Frequency = "SQL Startup";

					break;

				case JobScheduleDbFreqType.SQLIdle:

					Frequency = "SQL Idle";

					break;
			}
			Time = GetTimeDescription(j.freq_subday_type, j.freq_subday_interval, j.ActiveStartDateTime, cultureInfo);

			// ToUniversalTime treats an unspecified-kind value as local time. The MinValue check
			// keeps the empty-date sentinel unchanged, so Created stays blank.
			CreatedDateTime = j.date_created == DateTime.MinValue ? DateTime.MinValue : j.date_created.ToUniversalTime();
		}

		/// <summary>
		/// Writes the relative and exact next-run text; a null value and DateTime.MinValue both
		/// mean there is no known run.
		/// </summary>
		private void NextRunIn(DateTime? run, DateTime now, string cultureInfo)
		{
			if (run is null || run.Value == DateTime.MinValue)
			{
				NextRunDateTime = "-";
				NextRunDateTimeTitle = "Unknown";
			}
			else
			{
				// A past run time gives a negative span. Humanize ignores the sign, so an overdue
				// run is shown as time ago.
				var span = run.Value - now;
				// For example, a run 2 hours after now gives "2 hours".
				NextRunDateTime = span < TimeSpan.Zero ? span.Duration().Humanize() + " ago" : span.Humanize();

				// The culture name must be one that CultureInfo.GetCultureInfo recognizes, or the
				// call throws CultureNotFoundException.
				NextRunDateTimeTitle = new DateTimeOffset(run.Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo(cultureInfo));
			}
		}

		/// <summary>
		/// Chooses Yes, No or Soon from IsActive and from where now falls against the active
		/// window. If IsActive is false and now lies inside the window, Active and ActiveTitle stay
		/// unset.
		/// </summary>
		private void SetActive(JobScheduleDb j, DateTime now, string cultureInfo)
		{
			if (j.IsActive)
			{
				Active = "Yes";

				var anEnd = EndTimeToString(cultureInfo, j);

				ActiveTitle = "Active between " + j.ActiveStartDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo(cultureInfo)) + " and " + anEnd;
			}
			else
			{
				if (j.ActiveEndDateTime < now)
				{
					NoLongerActive = true;
					Active = "No";

					ActiveTitle = "Was active until " + j.ActiveEndDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo(cultureInfo));
				}

				if (j.ActiveStartDateTime > now)
				{
					var anEnd = EndTimeToString(cultureInfo, j);

					Active = "Soon";
					ActiveTitle = "Will be active between " + j.ActiveStartDateTime.ToString("O") + " and " + anEnd;
				}
			}
		}

		/// <summary>
		/// A recurrence factor above 1 gives text such as "Every 3 Weeks"; a factor of 0 or 1 gives
		/// the plain word, such as "Weekly".
		/// </summary>
		private void SetFrequencyRecurrenceFactor(JobScheduleDb j, string everyInterval, string interval)
		{
			Frequency = j.freq_recurrence_factor > 1 ? $"Every {j.freq_recurrence_factor} {everyInterval}" : interval;
		}

		/// <summary>
		/// Reads freq_interval as a day bit mask, with 1 for Sunday up to 64 for Saturday. For
		/// example, 42 (2+8+32) gives "Monday, Wednesday, Friday", and 0 gives an empty string.
		/// </summary>
		private static string GetWeeklyDays(int freqInterval)
		{
			var days = new List<string>();

			if ((freqInterval & 1) > 0)
			{
				days.Add("Sunday");
			}

			if ((freqInterval & 2) > 0)
			{
				days.Add("Monday");
			}

			if ((freqInterval & 4) > 0)
			{
				days.Add("Tuesday");
			}

			if ((freqInterval & 8) > 0)
			{
				days.Add("Wednesday");
			}

			if ((freqInterval & 16) > 0)
			{
				days.Add("Thursday");
			}

			if ((freqInterval & 32) > 0)
			{
				days.Add("Friday");
			}

			if ((freqInterval & 64) > 0)
			{
				days.Add("Saturday");
			}

			return string.Join(", ", days);
		}

		/// <summary>
		/// relativeInterval is a single flag (1, 2, 4, 8 or 16), and interval indexes the name
		/// table from 1 to 10, so 16 and 8 give "Last Day". An unknown part becomes empty and Trim
		/// drops the extra space, so 3 and 2 give "Monday".
		/// </summary>
		private static string GetMonthlyInterval(int relativeInterval, int interval)
		{
			var relative = relativeInterval switch
			{
				1 => "First",
				2 => "Second",
				4 => "Third",
				8 => "Fourth",
				16 => "Last",
				_ => ""
			};

			var intervals = new[] { "", "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Day", "Weekday", "Weekend" };
			var byWhat = interval < intervals.Length ? intervals[interval] : "";

			var desc = $"{relative} {byWhat}".Trim();
			return desc;
		}

		/// <summary>
		/// subdayType 1 means once, at the time of day of startDateTime. Types 2, 4 and 8 repeat
		/// every subdayInterval seconds, minutes or hours, so 4 and 15 give "Every 15 minutes". Any
		/// other type gives an empty string.
		/// </summary>
		private static string GetTimeDescription(int subdayType, int subdayInterval, DateTime startDateTime, string cultureInfo)
		{
			string description;
			switch (subdayType)
			{
				case 1:
					description = startDateTime.ToString("HH:mm:ss", CultureInfo.GetCultureInfo(cultureInfo));
					break;
				case 2:
					description = "Every " + TimeSpan.FromSeconds(subdayInterval).Humanize();
					break;
				case 4:
					description = "Every " + TimeSpan.FromMinutes(subdayInterval).Humanize();
					break;
				case 8:
					description = "Every " + TimeSpan.FromHours(subdayInterval).Humanize();
					break;
				default:
					description = "";
					break;
			}

			return description;
		}

		private static string EndTimeToString(string cultureInfo, JobScheduleDb j)
		{
			// An end in year 9999 or later is treated as having no end.
			return j.ActiveEndDateTime >= new DateTime(9999, 1, 1)
				? "forever, following Gallerel into the infinity"
				: j.ActiveEndDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.GetCultureInfo(cultureInfo));
		}
	}
}
