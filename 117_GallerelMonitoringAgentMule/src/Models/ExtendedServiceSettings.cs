using Gallerel.Libraries.Service.Models;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Mule.Models
{
    /// <summary>
    /// Shared by all work items; the lists are created up front so readers never see null before
    /// settings load.
    /// </summary>
    public class ExtendedServiceSettings : ServiceSettings
    {
        /// <summary>
        /// A list containing all Mules that are to be monitored.  
        /// </summary>
        public List<MuleObject> Mules { get; set; }

        /// <summary>
        /// A list containing all CloudHubs that are to be monitored.  
        /// </summary>
        public List<Mule4Object> MuleCloudHubs { get; set; }

        /// <summary>
        /// A list containing all Hybrids that are to be monitored.  
        /// </summary>
        public List<Mule4Object> MuleHybrids { get; set; }


        /// <summary>
        /// Constructor to ensure the List Objects are initialized.  
        /// </summary>
        public ExtendedServiceSettings()
        {
            Mules = new List<MuleObject>();
            MuleCloudHubs = new List<Mule4Object>();
            MuleHybrids = new List<Mule4Object>();
        }
    }
}
