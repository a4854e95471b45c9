/*
 * Snapshot of instance counts by state for one application and service at LogDateTime. Counts are
 * doubles so missing readings can be NaN, and [Serializable] lets serializers that require the
 * attribute handle it.
 */
using System;

using Gallerel.MonitoringAgent.BizTalk.Models.Data.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    [Serializable]
    public class InstancesStatistic : IStatistic
    {
        public InstancesStatistic()
        {
        }

        public double ActiveInstances { get; set; }
        public int ApplicationId { get; set; }
        public double DehydratedOrchestrationInstances { get; set; }
        public DateTime LogDateTime { get; set; }
        public double ReadyToRunInstances { get; set; }
        public double ScheduledInstances { get; set; }
        public Guid ServiceId { get; set; }
        public double SuspendedNotResumableInstances { get; set; }
        public double SuspendedResumableInstances { get; set; }
    }
}
