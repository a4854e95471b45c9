using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Used for calculating Suspended Resumable Instances That Should be Resumed.
    /// </summary>
    public class SuspendedInstanceResumeTryCount
    {
        /// <summary>
        /// Gets or sets the suspended instance identifier.
        /// </summary>
        /// <value>
        /// The suspended instance identifier.
        /// </value>
        public Guid SuspendedInstanceId { get; set; }

        /// <summary>
        /// Gets or sets the resume try count.
        /// </summary>
        /// <value>
        /// The resume try count.
        /// </value>
        public int ResumeTryCount { get; set; }
    }
}
