/*
 * Groups the services seen on the inbound and outbound side of each service, with one entry per
 * service name. Update looks for the entry whose Service name matches through Strings.Compare,
 * appends a new entry if there is none, and then adds the other service to one of its two lists.
 */
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Models.Port
{
    internal class ServiceRelation
    {
        public ServiceRelation(Service newService)
        {
            Service = newService;
            Inbound = new List<Service>();
            Outbound = new List<Service>();
        }

        public Service Service { get; set; }

        public List<Service> Inbound { get; set; }

        public List<Service> Outbound { get; set; }


        internal static void Update(List<ServiceRelation> serviceRelationsToUpdate, Service newService, Service service, bool isInbound)
        {
            ServiceRelation serviceRelation = serviceRelationsToUpdate.FirstOrDefault(sr => Strings.Compare(sr.Service.Name, newService.Name));

            // When an entry already exists, newService is not stored; the entry keeps the Service
            // it was created with.
            if (serviceRelation == null)
            {
                serviceRelation = new ServiceRelation(newService);
                serviceRelationsToUpdate.Add(serviceRelation);
            }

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
