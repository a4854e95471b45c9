/*
 * Orders days of the week Monday first and Sunday last by comparing remapped numbers.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models
{
    public class DayOfWeekComparer : IComparer<DayOfWeek>
    {
        public int Compare(DayOfWeek x, DayOfWeek y)
        {
            return ModifyDayOfWeek(x).CompareTo(ModifyDayOfWeek(y));
        }

        private static int ModifyDayOfWeek(DayOfWeek x)
        {
            // DayOfWeek numbers Sunday as 0, so mapping it to 7 puts it after Saturday (6).
            if(x == DayOfWeek.Sunday) return 7;
            return (int)x;
        }
    }
}
