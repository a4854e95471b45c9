/*
 * Describes one session in a lock-wait report: its id, status and command, its database, the
 * session blocking it, and its wait details. WaitTimeSpan turns the millisecond WaitTime into
 * short readable text. StartTime is internal, and the start time is also exposed as preformatted
 * strings.
 */
namespace Gallerel.MonitoringAgent.Database.Models.ViewModels
{
    using System;
    using Gallerel.Libraries.Common.Generic;

    public class SPIDLock
    {
        public short SPID { get; set; }

        internal DateTime? StartTime { get; set; }
        public string Status { get; set; }
        public string Command { get; set; }
        public short DatabaseId { get; set; }
        public string DatabaseName { get; set; }
        public short BlockedBy { get; set; }
        public int WaitTime { get; set; }

        public string WaitTimeSpan => TimeSpans.Floor(TimeSpan
            .FromMilliseconds(this.WaitTime), 1)
            .ToReadableString(1, TimeSpans.DisplayFormat.Short);
        public string LastWaitType { get; set; }
        public string WaitType { get; set; }
        public string StartTimeUTC { get; set; }
        public string FormattedStartTime { get; set; }
    }
}
