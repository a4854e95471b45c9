/*
 * Extends ServiceInstance with end time, total suspended time, last manager and application name.
 * The completion reason and its icon come only from IsTerminated, so any entry that is not
 * terminated reads as Resumed.
 */
using System;
using Gallerel.MonitoringAgent.BizTalk.Helpers;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class ServiceInstanceHistory : ServiceInstance
    {
        /// <summary>
        /// Both end time strings are empty while EndDateTime is null.
        /// </summary>
        public string EndTime => EndDateTime.HasValue ? EndDateTime.Value.ToIsoUtc() : string.Empty;
        public string EndTimeUTC => EndDateTime.HasValue ? EndDateTime.Value.ToReadableUtc() : string.Empty;

        public DateTime? EndDateTime { get; set; }
        public string TotalSuspendedTime { get; set; }

        public bool IsTerminated { get; set; }
        public string LastManagedBy { get; set; }
        public string CompletedReason => IsTerminated ? "Terminated" : "Resumed";
        public string CompletedReasonIcon => IsTerminated ? "fa-tombstone" : "fa-person-walking-arrow-loop-left text-success";
        public string ApplicationName { get; set; }
    }
}
