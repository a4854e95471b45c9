/*
 * Holds one job step as read from storage. It carries the step's success and failure actions, its
 * retry settings, and its last-run date and time as separate integers, and it combines those
 * integers into a DateTime on demand.
 */
namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    using System;

    public class JobStepDb
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public JobStepAction OnSuccessAction { get; set; }
        public int OnSuccessGoToNumber { get; set; }
        public JobStepAction OnFailureAction { get; set; }
        public int OnFailureGoToNumber { get; set; }
        public int RetryAttempts { get; set; }
        public int RetryInterval { get; set; }
        public int LastRunDate { get; set; }
        public int LastRunTime { get; set; }
        public JobStatus? LastRunStatus { get; set; }
        private DateTime? lastRunDateTime = null;

        public DateTime? LastRunDateTime
        {
            get
            {
                // Only a step with a last-run status gets a time; without one the getter returns
                // null and parses nothing.
                if (this.LastRunStatus.HasValue)
                {
                    if (this.lastRunDateTime == null)
                    {
                        // The date is padded to eight digits and the time to six, then parsed as
                        // yyyyMMddHHmmss, so time 93005 becomes 093005 and reads as 09:30:05. The
                        // parsed value is cached in the field, so later reads do not parse again.
                        this.lastRunDateTime = DateTime.ParseExact($"{FormatIntegerDate(LastRunDate):D8}{LastRunTime:D6}", "yyyyMMddHHmmss", null);

                    }
                    return this.lastRunDateTime.Value;
                }

                return null;
            }
        }

        private int FormatIntegerDate(int date)
        {
            // Any value below 10101, including 0, is raised to 10101, which pads to 00010101, the
            // first day of year 1, so the parse has a valid date.
            if (date < 10101)
            {
                date = 10101;
            }

            return date;
        }
    }
}
