/*
 * Sorts weekdays Monday first: Sunday (enum 0) is remapped to 7, so it compares after Saturday
 * (6).
 */
using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.FileFolder.Helpers
{
    public class DayOfWeekComparer : IComparer<DayOfWeek>
    {
        public int Compare(DayOfWeek x, DayOfWeek y)
        {
            return ModifyDayOfWeek(x).CompareTo(ModifyDayOfWeek(y));
        }

        private static int ModifyDayOfWeek(DayOfWeek x)
        {
            return x == DayOfWeek.Sunday ? 7 : (int)x;
        }

    }    
}
