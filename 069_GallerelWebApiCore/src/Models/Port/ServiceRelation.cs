/*
 * Groups linked services under a keyed service, recording which links are inbound and which are
 * outbound. Update finds or creates the group for a service by name and appends the linked service
 * to one of its two lists, so repeated calls build up all relations in one shared list.
 */
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.WebAPICore.Models.Port
{
    internal class ServiceRelation
    {
        /// <summary>
        /// Both lists start empty so that Update can append to them without null checks.
        /// </summary>
        public ServiceRelation(Libraries.Model.Config.Service newService)
        {
            this.Service = newService;
            Inbound = new List<Libraries.Model.Config.Service>();
            Outbound = new List<Libraries.Model.Config.Service>();
        }

        public Libraries.Model.Config.Service Service { get; set; }
        public List<Libraries.Model.Config.Service> Inbound { get; set; }
        public List<Libraries.Model.Config.Service> Outbound { get; set; }

        internal static void Update(List<ServiceRelation> serviceRelationsToUpdate, Gallerel.Libraries.Model.Config.Service newService, Gallerel.Libraries.Model.Config.Service service, bool isInbound)
        {
            // Lookup is by name through Strings.Compare, so a different service object with a
            // matching name joins the existing entry instead of creating a new one.
            var serviceRelation = serviceRelationsToUpdate.FirstOrDefault(sr => Strings.Compare(sr.Service.Name, newService.Name));

            if (serviceRelation == null)
            {
                serviceRelation = new ServiceRelation(newService);
                serviceRelationsToUpdate.Add(serviceRelation);
            }

            // Duplicates are not filtered: calling twice with the same service adds it twice.
            if (isInbound)
            {
                serviceRelation.Inbound.Add(service);
            }
            else
            {
                serviceRelation.Outbound.Add(service);
            }
        }
    }
}
