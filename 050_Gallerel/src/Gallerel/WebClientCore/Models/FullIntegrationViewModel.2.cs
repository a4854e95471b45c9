/*
 * Bundles one integration with its services, contracts, systems, endpoints and message types. The
 * constructor starts every property as an empty object or list, so views can enumerate them
 * without null checks. The full Config.System name is spelled out so it does not resolve to the
 * System namespace.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{

    public class FullIntegrationViewModel
    {
        public FullIntegrationViewModel()
        {
            Integration = new Integration();
            Services = new List<Service>();
            Contracts = new List<Contract>();
            Systems = new List<Gallerel.Libraries.Model.Config.System>();
            EndPoints = new List<EndPoint>();
            MessageTypes = new List<MessageType>();
        }

        public Gallerel.Libraries.Model.Config.Integration Integration { get; set; }
        public List<Service> Services { get; set; }
        public List<Contract> Contracts { get; set; }
        public List<Gallerel.Libraries.Model.Config.System> Systems { get; set; }
        public List<EndPoint> EndPoints { get; set; }
        public List<MessageType> MessageTypes { get; set; }
    }
}
