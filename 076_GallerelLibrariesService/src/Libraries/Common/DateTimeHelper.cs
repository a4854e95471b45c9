using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Common.Time
{
    public static class DateTimeHelper
    {
        /// <summary>
        /// The dates (midnight) of the calendar days from start's date to end's date that fall on
        /// the given weekday, oldest first; the last one is the most recent.
        /// </summary>
        public static List<DateTime> DayOfWeekDateTimes(DateTime start, DateTime end, DayOfWeek dayOfWeek)
        {
            var days = new List<DateTime>();

            for (var i = 0; i < (end > start ? (end.Date - start.Date).Days + 1 : 0); i++)
            {
                if (end.AddDays(-i).DayOfWeek == dayOfWeek)
                {
                    days.Insert(0, end.AddDays(-i).Date);
                }
            }

            return days;
        }
    }
}
