/*
 * Bundles an integration with its services, contracts, systems, endpoints and message types, plus
 * three prepared strings: systemGroups, repositoryItems and JsPlumbJson. The constructor starts
 * the integration and every list empty so views can enumerate them without null checks. The three
 * strings stay null until set.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    public class IntegrationLandscapeViewModel
    {
        public IntegrationLandscapeViewModel()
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
        public string systemGroups { get; set; }
        public string repositoryItems { get; set; }
        public string JsPlumbJson { get; set; }

    }
}
