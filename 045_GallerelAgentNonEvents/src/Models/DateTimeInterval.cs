/*
 * Mutable pair of instants; nothing here requires Start to precede End.
 */
using System;

namespace Gallerel.Agent.NonEvents.Models
{
    public class DateTimeInterval
    {
        public DateTimeOffset Start { get; set; }

        public DateTimeOffset End { get; set; }
    }
}
