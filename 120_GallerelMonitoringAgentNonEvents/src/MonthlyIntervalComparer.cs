/*
 * Orders monthly intervals by start day, moving those whose start day is after their end day ahead
 * of the others.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.NonEvents.Models.Settings;

namespace Gallerel.MonitoringAgent.NonEvents
{
    public class MonthlyIntervalComparer : IComparer<MonthlyInterval>
    {
        public int Compare(MonthlyInterval x, MonthlyInterval y)
        {
            var xday = x.StartDay;
            var yday = y.StartDay;

            // Negating the start sorts such intervals first: days 25 to 5 become -25 and come
            // before days 1 to 10.
            if (x.StartDay > x.EndDay)
            {
                xday = 0 - x.StartDay;
            }

            if (y.StartDay > y.EndDay)
            {
                yday = 0 - y.StartDay;
            }

            return xday.CompareTo(yday);
        }
    }
}
