/*
 * Display form of one job schedule: frequency, interval, timing, start, end and next run are
 * already text, while LastRunTime stays a DateTime.
 */
using System;
using System.Runtime.CompilerServices;

namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    public class JobSchedule
    {
        public int ScheduleId { get; set; }
        public string ScheduleName { get; set; }
        public string Frequency { get; set; }
        public string Interval { get; set; }
        public string Timing { get; set; }
        public string ActiveStartTime { get; set; }
        public string EndStartTime { get; set; }
        public string NextRunTime { get; set; }
        public DateTime LastRunTime { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
