/*
 * Date helpers for schedule maths: Next finds the same or a following weekday, and the other
 * helpers step in whole weeks or test for the month's final seven days.
 */
using System;

namespace Gallerel.MonitoringAgent.Database.Extensions
{
    public static class DateTimeExtensions
    {
        static DateTime Next(this DateTime date, DayOfWeek dayOfWeek)
        {
            // For a Wednesday date and a Monday target, (7 + 1 − 3) adds 5 days. When the target
            // equals the date's weekday, 0 days are added.
            return date.AddDays(((dayOfWeek < date.DayOfWeek ? 7 : 0) + dayOfWeek - date.DayOfWeek));
        }

        public static DateTime GetNthWeekofMonth(DateTime date, int nthWeek, DayOfWeek dayOfWeek)
        {
            return Next(date, dayOfWeek).AddDays((nthWeek - 1) * 7);
        }

        public static bool IsLastOfMonth(DateTime date)
        {
            DateTime d = date.AddDays(7);

            return d.Month == date.Month ? false : true;
        }

        public static DateTime GetLastDayOFWeekDay(DateTime date)
        {
            return date.AddDays(-7);
        }
    }
}
