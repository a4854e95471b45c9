/*
 * Holds an interval's start and end plus an OutSideInterval flag, all settable only within this
 * assembly.
 */
using System;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class PartialIntervalSearchData
    {
        public DateTime StartInterval { get; internal set; }

        public DateTime EndInterval { get; internal set; }
    
        public bool OutSideInterval { get; internal set; }
    }
}
