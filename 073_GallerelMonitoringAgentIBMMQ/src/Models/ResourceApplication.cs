using Gallerel.Libraries.Contracts.DataContracts;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.IBMMQ.Models
{
    /// <summary>
    /// Resource and Application Contract
    /// </summary>
    internal class ResourceApplication
    {
        /// <summary>
        /// The application
        /// </summary>
        public List<Application> Applications { get; set; }

        /// <summary>
        /// The resource
        /// </summary>
        public List<Resource> Resources { get; set; }
    }
}
