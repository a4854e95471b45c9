/*
 * Sorts weekdays Monday first and Sunday last.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.Agent.NonEvents.Models
{
    public class DayOfWeekComparer : IComparer<DayOfWeek>
    {
        public int Compare(DayOfWeek x, DayOfWeek y) => ModifyDayOfWeek(x).CompareTo(ModifyDayOfWeek(y));

        /// <summary>
        /// Sunday's enum value 0 becomes 7; the others keep 1 to 6.
        /// </summary>
        private static int ModifyDayOfWeek(DayOfWeek x) => x == DayOfWeek.Sunday ? 7 : (int)x;
    }
}
