/*
 * Represents a time-of-day window between two TimeSpan values that may wrap past midnight.
 * Membership, containment and duration handle both orderings of Start and End, and NextStart
 * measures how long until the window next opens.
 */
using Gallerel.Libraries.Models.Generic.Base.Interfaces;
using System;

namespace Gallerel.Libraries.Models.Generic.Base.Time
{
    public class Interval : IRange<TimeSpan>
    {
        private TimeSpan _start;
        private TimeSpan _end;

        public Interval()
        {
        }

        public Interval(TimeSpan start, TimeSpan end)
        {
            _start = start;
            _end = end;
        }

        public TimeSpan Start
        {
            get { return this._start; }
            set { this._start = value; }
        }

        public TimeSpan End
        {
            get { return this._end; }
            set { this._end = value; }
        }

        public TimeSpan Duration
        {
            // Takes the absolute difference, so 22:00 to 06:00 yields 16 hours, not the 8 hours
            // the wrapped window covers.
            get { return (_start <= _end) ? _end - _start : _start - _end; }
        }

        public bool Includes(TimeSpan value)
        {
            return IsWithinInterval(value);
        }

        public bool Includes(IRange<TimeSpan> range)
        {
            // Checks only the two endpoints of the other range, each with the wrap-aware test.
            return (IsWithinInterval(range.Start) && (IsWithinInterval(range.End)));
        }

        /// <summary>
        /// Based on information from http://www.java2s.com/Tutorials/CSharp/Date_Functions/DateTime_Function/Determine_whether_current_time_within_a_time_interval_C_Sharp.htm
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public bool IsWithinInterval(TimeSpan now)
        {
            // When Start is at or before End this is an ordinary window with inclusive bounds.
            // Otherwise the window crosses midnight, and a time matches if it is at or after Start
            // or at or before End, so 22:00–06:00 accepts 23:00 and 05:00 but rejects 12:00.
            if (_start <= _end)
            {
                if ((_start <= now) && (now <= _end))
                {
                    return true;
                }
            }
            else if ((_start <= now) || (now <= _end))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Based on information from http://www.java2s.com/Tutorials/CSharp/Date_Functions/DateTime_Function/Check_whether_time_is_within_a_certain_interval_C_Sharp.htm
        /// </summary>
        /// <param name="now"></param>
        /// <returns></returns>
        public TimeSpan NextStart(TimeSpan now)
        {
            TimeSpan transition;

            // Ignores End and assumes a 24-hour day. With Start at 08:00, now at 06:00 gives 2
            // hours, now at 20:00 gives 24h + 8h − 20h = 12 hours, and exactly 08:00 gives zero.
            if (now < _start)
            {
                // Ends on same day
                transition = _start.Subtract(now);
            }
            else if (now > _start)
            {
                // Ends on next day
                var nextDayStart = TimeSpan.FromHours(24);
                nextDayStart = nextDayStart.Add(_start);
                transition = nextDayStart.Subtract(now);
            }
            else
            {
                transition = new TimeSpan();
            }

            return transition;
        }
    }
}
