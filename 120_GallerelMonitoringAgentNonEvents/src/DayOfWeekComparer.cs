using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents
{
    public class DayOfWeekComparer : IComparer<DayOfWeek>
    {
        /// <summary>
        /// Sorts Monday first and Sunday last, instead of the enum's Sunday-first order.
        /// </summary>
        public int Compare(DayOfWeek x, DayOfWeek y)
        {
            // Need to change Sunday to be the last day of week..
            return ModifyDayOfWeek(x).CompareTo(ModifyDayOfWeek(y));
        }

        private static int ModifyDayOfWeek(DayOfWeek x)
        {
            // Sunday is 0 in the enum and becomes 7 here. Example: Sunday(7) sorts after
            // Saturday(6).
            if ((int)x == 0) return 7;

            return (int) x;
        }
    }
}
