/*
 * Holds one schedule of a job, with every field kept as plain text rather than parsed times or
 * dates; SqlJobViewModel lists these.
 */
namespace Gallerel.MonitoringAgent.Database.Models
{
    public class ScheduleInJob
    {
        public string ScheduleName { get; set; }
        public string Frequency { get; set; }
        public string Interval { get; set; }
        public string Time { get; set; }
        public string NextRunTime { get; set; }
        public string StartDate { get; set; }
        public string EndDate { get; set; }
    }
}
