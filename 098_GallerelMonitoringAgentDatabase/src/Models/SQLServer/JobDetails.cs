using System;

namespace Gallerel.MonitoringAgent.Database.Models.SQLServer
{
    /// <summary>
    /// Agent job row with its current run state and last outcome.
    /// </summary>
    public class JobDetails
    {
        public Guid JobId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// License check
        /// </summary>
        public bool Enabled { get; set; }

        /// <summary>
        /// Both may be null; IsRunning is a separate stored value and is not derived from them
        /// here.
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

        public string Category { get; set; }

        public string Owner { get; set; }

        /// <summary>
        /// Not nullable, unlike the execution times.
        /// </summary>
        public DateTime Created { get; set; }
        public DateTime Modified { get; set; }
    }
}
