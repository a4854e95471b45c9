using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Represents Host Instances Statistics
    /// </summary>
    [Serializable]
    public class InstancesStatistic : IStatistic
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InstancesStatistic"/> class.
        /// </summary>
        public InstancesStatistic()
        {
        }

        /// <summary>
        /// Gets or sets Created Date Time
        /// </summary>
        /// <value>
        /// Date Time.
        /// </value>
        public DateTime LogDateTime { get; set; }

        /// <summary>
        /// Gets or sets the service identifier.
        /// </summary>
        /// <value>
        /// The service identifier.
        /// </value>
        public Guid ServiceId { get; set; }
        /// <summary>
        /// Application identifier stored alongside the service identifier; unlike ServiceId it is a
        /// plain integer, so zero is what an unset value reads as. The counts below are doubles
        /// rather than integers so they can carry values read from performance counters or
        /// aggregates without conversion, and a count of zero is a real reading, not a missing one.
        /// </summary>
        public int ApplicationId { get; set; }

        /// <summary>
        /// Gets or sets the active instances.
        /// </summary>
        /// <value>
        /// The active instances.
        /// </value>
        public double ActiveInstances { get; set; }

        /// <summary>
        /// Gets or sets the dehyrated orchestration instances.
        /// </summary>
        /// <value>
        /// The dehyrated orchestration instances.
        /// </value>
        public double DehydratedOrchestrationInstances { get; set; }

        /// <summary>
        /// Gets or sets the ready to run instances.
        /// </summary>
        /// <value>
        /// The ready to run instances.
        /// </value>
        public double ReadyToRunInstances { get; set; }

        /// <summary>
        /// Gets or sets the scheduled instances.
        /// </summary>
        /// <value>
        /// The scheduled instances.
        /// </value>
        public double ScheduledInstances { get; set; }

        /// <summary>
        /// Gets or sets the suspended not resumable instances.
        /// </summary>
        /// <value>
        /// The suspended not resumable instances.
        /// </value>
        public double SuspendedNotResumableInstances { get; set; }

        /// <summary>
        /// Gets or sets the suspended resumable instances.
        /// </summary>
        /// <value>
        /// The suspended resumable instances.
        /// </value>
        public double SuspendedResumableInstances { get; set; }
    }
}
