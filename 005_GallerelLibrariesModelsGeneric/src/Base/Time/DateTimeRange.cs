/*
 * Holds a closed range of two DateTime values with inclusive bounds. Nothing orders Start and End,
 * so a range built with Start after End contains no single value.
 */
using Gallerel.Libraries.Models.Generic.Base.Interfaces;
using System;

namespace Gallerel.Libraries.Models.Generic.Base.Time
{
    public class DateTimeRange : IRange<DateTime>
    {
        public DateTimeRange(DateTime start, DateTime end)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public bool Includes(DateTime value)
        {
            return ((Start <= value) && (value <= End));
        }

        /// <summary>
        /// True only when the other range lies wholly inside this one; a range that merely overlaps
        /// returns false.
        /// </summary>
        public bool Includes(IRange<DateTime> range)
        {
            return ((Start <= range.Start) && (range.End <= End));
        }
    }
}
