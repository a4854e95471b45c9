/*
 * Gathers one integration together with its services, contracts, systems, endpoints and message
 * types for a single view.
 */
using System.Collections.Generic;
using System.Web;

using Dc = Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models
{
    public class FullIntegrationViewModel
    {
        /// <summary>
        /// Starts every collection empty and the integration as a new instance, so a freshly
        /// constructed model has no null members.
        /// </summary>
        public FullIntegrationViewModel()
        {
            this.Integration = new Dc.Integration();
            this.Services = [];
            this.Contracts = [];
            this.Systems = [];
            this.EndPoints = [];
            this.MessageTypes = [];
        }

        public Dc.Integration Integration { get; set; }
        public List<Dc.Service> Services { get; set; }
        public List<Dc.Contract> Contracts { get; set; }
        public List<Dc.System> Systems { get; set; }
        public List<Dc.EndPoint> EndPoints { get; set; }
        public List<Dc.MessageType> MessageTypes { get; set; }

        // Navigation support
        public bool NamesPageBreadcrumb { get; set; }

        // The overview tab: the environment and customer the Web API's settings name, and the integration seen as a
        // configuration of its services there.
        public string EnvironmentName { get; set; }
        public string EnvironmentColor { get; set; }
        public string CustomerName { get; set; }

        public IntegrationSystemConfiguration SystemConfiguration => new()
        {
            Name = Integration?.Name,
            IsDeleted = Integration?.IsDeleted == true,
            Domain = CustomerName,
            Machine = new IntegrationMachine { Environment = EnvironmentName, EnvironmentColor = EnvironmentColor },
            Services = Services
        };

        public string MachineName => Integration?.Name;

        /// <summary>No page lists an integration's configuration exceptions, so the header links none.</summary>
        public RepositoryLinks RepositoryLinks { get; set; }
    }
}
