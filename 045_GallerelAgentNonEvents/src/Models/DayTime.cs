/*
 * Pairs a weekday with a time of day held as unparsed text.
 */
using System;

namespace Gallerel.Agent.NonEvents.Models
{
    public class DayTime
    {
        public DayOfWeek DayOfWeek { get; set; }

        public string Time { get; set; }
    }
}
