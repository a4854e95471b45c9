using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic;

using System;

namespace Gallerel.Libraries.Model.Api.v1_0
{
    /// <summary>
    /// Class for monitor agent status
    /// </summary>
    public class MonitorAgentStatus
    {
        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public MonitorAgentStatus()
        {
        }
        /// <summary>
        /// The Monitor Agent ID
        /// </summary>
        public int MonitorAgentId { get; set; }

        /// <summary>
        /// The Alive Status.
        /// </summary>
        public bool IsAlive { get; set; }
        /// <summary>
        /// Last time the agent responded. IsAlive is stored separately and is not derived from
        /// this.
        /// </summary>
        public DateTime LastPing { get; set; }
    }
}
