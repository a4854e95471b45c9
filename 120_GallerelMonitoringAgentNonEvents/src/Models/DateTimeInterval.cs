/*
 * Holds a start and an end offset; nothing checks that Start comes before End.
 */
using System;

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    public class DateTimeInterval
    {
        #region Properties

        public DateTimeOffset Start { get; set; }
        
        public DateTimeOffset End { get; set; }

        #endregion
    }
}
