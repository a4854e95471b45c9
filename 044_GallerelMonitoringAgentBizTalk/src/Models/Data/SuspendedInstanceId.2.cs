using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Data
{
    /// <summary>
    /// Contains Information about Suspended InstanceIds because of Changed Watch Errors
    /// Used in Dictionary
    /// </summary>
    public class SuspendedInstanceId
    {
        /// <summary>
        /// Gets or sets the index - an Id as variable
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the instance id value
        /// </summary>
        /// <value>
        /// The instance id.
        /// </value>
        public Guid InstanceId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this Suspended Instance has open comments.
        /// </summary>
        /// <value>
        ///   <c>true</c> if open comments; otherwise, <c>false</c>.
        /// </value>
        public bool OpenComments { get; set; }
    }
}
