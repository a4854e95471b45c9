/*
 * Holds one history row of a job step: job and step identity, outcome codes and message, run date
 * and duration, notified operators, retry count, server and instance id. RunStatus and SQLSeverity
 * stay plain ints, with no mapping to names.
 */
using System;

namespace Gallerel.MonitoringAgent.SQL.Models
{
    public class JobHistory
    {
        public int StepId { get; set; }
        public string StepName { get; set; }
        public string JobName { get; set; }
        public string ExecutionStatus { get; set; }
        public int SQLMessageId { get; set; }
        public string Message { get; set; }
        public Guid JobId { get; set; }
        public int SQLSeverity { get; set; }
        public int RunStatus { get; set; }
        public DateTime RunDate { get; set; }
        public TimeSpan RunDuration { get; set; }
        public string OperatorEmailed { get; set; }
        public string OperatorNetSent { get; set; }
        public string OperatorPaged { get; set; }
        public int RetriesAttempted { get; set; }
        public string Server { get; set; }
        public int InstanceId { get; set; }
    }
}
