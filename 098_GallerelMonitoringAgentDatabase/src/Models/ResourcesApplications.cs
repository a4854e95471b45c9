/*
 * Collects resources and applications in two lists that start empty, and merges several such
 * collections into a new one.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.Database.Models
{
    public class ResourcesApplications
    {
        public ResourcesApplications()
        {
            Resources = new List<Resource>();
            Applications = new List<Application>();
        }

        public List<Resource> Resources { get; set; }

        public List<Application> Applications { get; set; }

        /// <summary>
        /// Appends the lists of every argument, in argument order, to a new object; duplicates are
        /// kept and no arguments yields empty lists. An argument whose list is null makes AddRange
        /// throw.
        /// </summary>
        public static ResourcesApplications Create(params ResourcesApplications[] resources)
        {
            var result = new ResourcesApplications();

            foreach (var item in resources)
            {
                result.Applications.AddRange(item.Applications);
                result.Resources.AddRange(item.Resources);
            }

            return result;
        }

        /// <summary>
        /// Add a new Resource and Applications to existing Resources and Applications
        /// </summary>
        /// <param name="resourcesApplications"></param>
        /// <returns></returns>
        public ResourcesApplications Add(ResourcesApplications resourcesApplications)
        {
            // Leaves this instance unchanged and returns a new merged object with this object's
            // entries first.
            return (ResourcesApplications.Create(this, resourcesApplications));
        }
    }
}
