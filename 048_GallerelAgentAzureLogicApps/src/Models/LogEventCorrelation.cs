/*
 * Creates three sequential identifiers once per instance and keeps a counter that hands out
 * increasing sequence numbers, which can be set back to zero.
 */
using System;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Agent.AzureLogicApps.Models
{
    public class LogEventCorrelation
    {
        public Guid LocalInterchangeId { get; }

        public Guid RunServiceInstanceActivityId { get; }

        public Guid TriggerServiceInstanceActivityId { get; }

        /// <summary>
        /// Pre-incremented by GetNextSequenceNumber, so the first call returns 1.
        /// </summary>
        private long serviceInstanceSequenceNumber = 0;

        public LogEventCorrelation()
        {
            this.LocalInterchangeId = (Guid)SequentialGuid.NewSequentialGuid();
            this.RunServiceInstanceActivityId = (Guid)SequentialGuid.NewSequentialGuid();
            this.TriggerServiceInstanceActivityId = (Guid)SequentialGuid.NewSequentialGuid();
        }

        // Increase the counter and returning new SequenceNumber.
        public long GetNextSequenceNumber() => ++this.serviceInstanceSequenceNumber;

        /// <summary>
        /// After this, the next GetNextSequenceNumber call returns 1 again.
        /// </summary>
        internal void ResetSequenceNumber() => this.serviceInstanceSequenceNumber = 0;
    }
}
