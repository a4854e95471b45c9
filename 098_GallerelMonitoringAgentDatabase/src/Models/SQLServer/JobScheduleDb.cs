/*
 * Maps a raw job schedule row whose dates and times are packed integers, converting the start, end
 * and next-run values to DateTime on first read and caching each. IsActive is computed by
 * SetIsActive for a given moment and must be set before it is read. Cached values do not follow
 * later changes to the raw fields.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    public class JobScheduleDb
    {
        public int schedule_id { get; set; }
        public string schedule_name { get; set; }

        /// <summary>
        /// Compare against Category to check validity
        /// </summary>
        public int enabled { get; set; }

        public JobScheduleDbFreqType freq_type { get; set; }
        public int freq_interval { get; set; }
        public int freq_subday_type { get; set; }
        public int freq_subday_interval { get; set; }
        public int freq_relative_interval { get; set; }
        public int freq_recurrence_factor { get; set; }
        public int active_start_date { get; set; }
        public int active_end_date { get; set; }
        public int active_start_time { get; set; }
        public int active_end_time { get; set; }
        public DateTime date_created { get; set; }
        public int next_run_date { get; set; }
        public int next_run_time { get; set; }


        public DateTime ActiveStartDateTime
        {
            get
            {
                if (_activeStartDateTime == null)
                {
                    // The date pads to eight digits and the time to six before parsing as
                    // yyyyMMddHHmmss; a time of 0 gives midnight, and an impossible part such as
                    // hour 24 makes ParseExact throw.
                    _activeStartDateTime = DateTime.ParseExact(string.Format("{0:D8}{1:D6}", FormatIntegerDate(active_start_date), active_start_time), "yyyyMMddHHmmss", null);
                }

                return (DateTime)_activeStartDateTime;
            }
        }

        public DateTime ActiveEndDateTime
        {
            get
            {
                if (_activeEndDateTime == null)
                {
                    _activeEndDateTime = DateTime.ParseExact(string.Format("{0:D8}{1:D6}", FormatIntegerDate(active_end_date), active_end_time), "yyyyMMddHHmmss", null);
                }

                return (DateTime)_activeEndDateTime;
            }
        }

        public DateTime NextRunDateTime
        {
            get
            {
                if (_nextRunDateTime == null)
                {
                    // Built the same way; a zero next_run_date clamps to the earliest DateTime
                    // date instead of failing.
                    var timing = string.Format("{0:D8}{1:D6}", FormatIntegerDate(next_run_date), next_run_time);
                    _nextRunDateTime = DateTime.ParseExact(timing, "yyyyMMddHHmmss", null);
                }

                return (DateTime)_nextRunDateTime;
            }
        }

        internal bool IsActive
        {
            get
            {
                if (_isActive != null)
                    return (bool)_isActive;

                // Reading before SetIsActive throws InvalidOperationException instead of returning
                // a default.
                throw new InvalidOperationException("SetIsActive MUST be executed first");
            }
        }

        internal void SetIsActive(DateTime now)
        {
            // Both bounds are strict, so a moment equal to the start or end counts as inactive;
            // calling again with another moment overwrites the result.
            _isActive = (ActiveStartDateTime < now && now < ActiveEndDateTime);
        }

        private int FormatIntegerDate(int date)
        {
            // Dates below 10101, such as 0, become 10101, which pads to 00010101, the earliest
            // date DateTime can hold, so the parse succeeds.
            if (date < 10101)
                date = 10101;
            return date;
        }

        private DateTime? _activeStartDateTime;
        private DateTime? _activeEndDateTime;
        private DateTime? _nextRunDateTime;
        private bool? _isActive;
    }
}
