/*
 * Maps one job schedule row, whose dates and times arrive as integers, and turns them into
 * DateTime values on demand. Each computed property builds a "yyyyMMddHHmmss" string from a date
 * and a time field and parses it on first read. The result is cached in a private nullable field,
 * so later changes to the integer fields are not reflected. SetIsActive must be called before
 * IsActive is meaningful, because IsActive is only assigned there.
 */
using System;

namespace Gallerel.Agent.Database.DAL
{
    public class JobScheduleDb
    {
        private DateTime? activeStartDateTime;

        private DateTime? activeEndDateTime;

        private DateTime? nextRunDateTime;

        public Int32 schedule_id { get; set; }

        public String schedule_name { get; set; } = string.Empty;

        public Int32 enabled { get; set; }

        public Int32 freq_type { get; set; }

        public Int32 freq_interval { get; set; }

        public Int32 freq_subday_type { get; set; }

        public Int32 freq_subday_interval { get; set; }

        public Int32 freq_relative_interval { get; set; }

        public Int32 freq_recurrence_factor { get; set; }

        public Int32 active_start_date { get; set; }

        public Int32 active_end_date { get; set; }

        public Int32 active_start_time { get; set; }

        public Int32 active_end_time { get; set; }

        public DateTime date_created { get; set; }

        public Int32 next_run_date { get; set; }

        public Int32 next_run_time { get; set; }

        /// <summary>
        /// Example: active_start_time 93000 is padded by D6 to "093000", which parses as 09:30:00
        /// on the given date; a date of 0 becomes 10101, padded to "00010101". An out-of-range time
        /// such as 240000 makes ParseExact throw FormatException.
        /// </summary>
        public DateTime ActiveStartDateTime
        {
            get
            {
                if (!activeStartDateTime.HasValue)
                {
                    activeStartDateTime = DateTime.ParseExact($"{FormatIntegerDate(active_start_date):D8}{active_start_time:D6}", "yyyyMMddHHmmss", null);
                }
                return activeStartDateTime.Value;
            }
        }
        public DateTime ActiveEndDateTime
        {
            get
            {
                if (!activeEndDateTime.HasValue)
                {
                    activeEndDateTime = DateTime.ParseExact($"{FormatIntegerDate(active_end_date):D8}{active_end_time:D6}", "yyyyMMddHHmmss", null);
                }
                return activeEndDateTime.Value;
            }
        }
        /// <summary>
        /// Uses the same lazy parse-and-cache as the two properties above, built from next_run_date
        /// and next_run_time.
        /// </summary>
        public DateTime NextRunDateTime
        {
            get
            {
                if (!nextRunDateTime.HasValue)
                {
                    var test = $"{FormatIntegerDate(next_run_date):D8}{next_run_time:D6}";
                    nextRunDateTime = DateTime.ParseExact(test, "yyyyMMddHHmmss", null);
                }
                return nextRunDateTime.Value;
            }
        }

        public Boolean IsActive { get; set; }

        /// <summary>
        /// Both bounds are inclusive, and enabled must be exactly 1. Reading both properties forces
        /// their first parse, so a malformed date or time throws here instead of giving false.
        /// </summary>
        public void SetIsActive(DateTime now)
        {
            this.IsActive = (this.enabled == 1 && this.ActiveStartDateTime <= now && this.ActiveEndDateTime >= now);
        }

        /// <summary>
        /// Is accepting partial <c>date</c> values like yMd = 0 yyyyMMdd = yyy...
        /// </summary>
        /// <param name="date"></param>
        /// <returns>Number of same length as <c>date</c></returns>
        private Int32 FormatIntegerDate(Int32 date)
        {
            // Partial dates has no effect
            if (date < 10101)  // 10101 = 0001-01-01
            {
                // Returns earliest date
                date = 10101;
            }

            // Any value below 10101, including 0 and negatives, is raised to 10101 so the
            // D8-padded string always has a valid year, month and day; larger values pass
            // unchanged.
            return date;
        }
    }
}
