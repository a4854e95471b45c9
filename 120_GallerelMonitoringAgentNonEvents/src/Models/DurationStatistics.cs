/*
 * Holds per-view run statistics in two lists, one for non-event views and one for ack/nak views,
 * with each entry keyed by view name. Each entry keeps its last and highest durations and the time
 * of its last run. It also turns its interval and schedule flags into tooltip text and a row of
 * Font Awesome icon markup for display. Times are shown as sortable universal strings, and a clear
 * time equal to the sentinel value yields an empty string.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
	public class DurationStatistics
	{
		public List<DurationStatistic> NonEvents { get; set; } = new List<DurationStatistic>();

		public List<DurationStatistic> AckNaks { get; set; } = new List<DurationStatistic>();
	}

	public class DurationStatistic
	{
		public string Name { get; set; }

		public long LastDuration { get; set; }

		public long MaxDuration { get; set; }

		public bool HasSchedule { get; set; }

        public bool IsFullInterval { get; set; }

        public bool HasPartialIntervals { get; set; }

        public bool HasMonthlyIntervals { get; set; }

        /// <summary>
        /// Lines are added in a fixed order and each ends in CRLF. Exactly one of the two schedule
        /// lines is always added, so the text is never empty: a full interval without a schedule
        /// gives two lines.
        /// </summary>
        public string LastRunTitle
        {
            get
            {
                var title = string.Empty;

                if (this.IsFullInterval)
                {
                    title += "This configuration uses a Full interval.\r\n";
                }
                if (this.HasPartialIntervals)
                {
                    title += "This configuration uses one or more Partial intervals.\r\n";
                }
                if (this.HasMonthlyIntervals)
                {
                    title += "This configuration uses one or more Monthly intervals.\r\n";
                }

                if (this.HasSchedule)
                {
                    title += "This configuration runs according to one or more schedules.\r\n";
                }
                else
                {
                    title += "This configuration runs frequently because it does not have a schedule.\r\n";
                }

                return title;
            }
        }

		/// <summary>
		/// Icons follow the same flag order as LastRunTitle, each followed by a space. Either the
		/// calendar-alt or the rabbit icon always ends the string.
		/// </summary>
		public string ScheduleIcon
		{
			get
			{
                var icon = string.Empty;

				if (this.IsFullInterval)
				{
					icon += "<i class=\"far fa-fw fa-arrows-left-right\"></i> ";
				}
                if (this.HasPartialIntervals)
                {
                    icon += "<i class=\"far fa-fw fa-sliders-v\"></i> ";
                }
                if (this.HasMonthlyIntervals)
                {
                    icon += "<i class=\"far fa-fw fa-calendar\"></i> ";
                }

				if (this.HasSchedule)
				{
					icon += "<i class=\"far fa-fw fa-calendar-alt\"></i> ";
				}
				else
				{
					icon += "<i class=\"far fa-fw fa-rabbit\"></i> ";
				}

                return icon;
			}
		}

		/// <summary>
		/// UTC
		/// </summary>
		public DateTime LastRunAt { get; set; }

		/// <summary>
		/// ISO 8601. 
		/// </summary>
		public string LastRun => this.LastRunAt.ToString("u");

		/// <summary>
		/// Uses the current culture's default format, unlike the "u" format of LastRun.
		/// </summary>
		public string LastRunUTC => this.LastRunAt.ToString();

		public DateTime LastClearDateTimeAt { get; set; }

		public string LastClearDateTime
		{
			get
			{
				// A value equal to this converted MinValue counts as never cleared and is shown as
				// empty text.
				if (this.LastClearDateTimeAt == DateTime.MinValue.ToUniversalTime())
				{
					return string.Empty;
				}

				return this.LastClearDateTimeAt.ToString("u");
			}
		}

		public string LastClearDateTimeUTC
		{
			get
			{
				if (this.LastClearDateTimeAt == DateTime.MinValue.ToUniversalTime())
				{
					return string.Empty;
				}

				return this.LastClearDateTimeAt.ToString();
			}
		}

		/// <summary>
		/// Reads MaxDuration as milliseconds, floors it through the shared TimeSpans helper and
		/// renders it in the long display form.
		/// </summary>
		public string FriendlyDuration => TimeSpans.ToReadableString(TimeSpans.Floor(TimeSpan.FromMilliseconds(this.MaxDuration), 1), 1, TimeSpans.DisplayFormat.Long);
	}
}
