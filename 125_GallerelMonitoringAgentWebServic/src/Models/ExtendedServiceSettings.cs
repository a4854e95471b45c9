/*
 * Extends the base service settings with the list of monitored web services and a list of
 * applications.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class ExtendedServiceSettings : ServiceSettings
    {
        /// <summary>
        /// Only WebServices is created here, and Applications stays null until it is assigned.
        /// </summary>
        public ExtendedServiceSettings()
        {
            WebServices = new List<WebService>();
        }

        public List<WebService> WebServices { get; set; }
        public List<Application> Applications { get; set; }
    }
}
