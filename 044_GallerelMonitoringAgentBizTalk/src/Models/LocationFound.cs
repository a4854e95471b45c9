/*
 * Groups the locations where an assembly was found on one server, with its assembly state.
 */
using System.Collections.Generic;
namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    public class LocationFound
    {
        public AssemblyState AssemblyState { get; set; }

        public List<Location> LocationList { get; set; }

        /// <summary>
        /// Defaults to false unless a caller sets it.
        /// </summary>
        public bool HigherVersionFound { get; set; } = false;

        public Server Server { get; set; }
    }
}
