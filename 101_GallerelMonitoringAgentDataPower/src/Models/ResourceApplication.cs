/*
 * An internal pair of Application and Resource lists from the shared contracts library.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.DataPower.Models
{
    internal class ResourceApplication
    {
        public List<Application> Applications { get; set; }
        public List<Resource> Resources { get; set; }
    }
}
