using System;

namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    /// <summary>
    /// Current run state of an agent job together with its consecutive failure count.
    /// </summary>
    public class JobState
    {
        public Guid JobId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// License check
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// IsRunning is stored as given and is not derived from these two here.
        /// </summary>
        public DateTime? StartExecutionTime { get; set; }
        public DateTime? StopExecutionTime { get; set; }

        /// <summary>
        /// Calculated by checking if StartExecutionTime is not NULL and StopExecutionTime is NULL
        /// </summary>
        public bool IsRunning { get; set; }
        public int? CurrentRunDuration { get; set; }

        /// <summary>
        /// Ignored when the Job is Running
        /// </summary>
        public JobStatus? LastRunStatus { get; set; }

        /// <summary>
        /// In SQL Agent time - not UTC time!
        /// </summary>
        public DateTime? LastRunTime { get; set; }

        /// <summary>
        /// Ignored when the Job is Running
        /// </summary>
        public int? LastRunDuration { get; set; }

        /// <summary>
        /// Null unless set; no default instance is created.
        /// </summary>
        public JobConsecutiveFails ConsecutiveFails { get; set; }
    }
}
