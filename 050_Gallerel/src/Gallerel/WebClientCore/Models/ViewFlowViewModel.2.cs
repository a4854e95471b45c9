/*
 * Collects the integrations, services, contracts, systems, endpoints, message types and flow
 * events shown in a flow view, along with a connections string and landscape positions. The
 * constructor starts the seven entity lists empty, so a view can enumerate them without null
 * checks. The connections string and the positions list are not initialised and stay null until
 * set.
 */
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class ViewFlowViewModel
{
   public ViewFlowViewModel()
   {
      this.Integrations = new List<Integration>();
      this.Services = new List<Service>();
      this.Contracts = new List<Contract>();
      this.Systems = new List<Gallerel.Libraries.Model.Config.System>();
      this.EndPoints = new List<EndPoint>();
      this.MessageTypes = new List<MessageType>();
      this.Events = new List<FlowEventDetailsEvent>();
   }

   public List<Integration> Integrations { get; set; }
   public List<Service> Services { get; set; }
   public List<Contract> Contracts { get; set; }
   public List<Gallerel.Libraries.Model.Config.System> Systems { get; set; }
   public List<EndPoint> EndPoints { get; set; }
   public List<MessageType> MessageTypes { get; set; }
   public List<FlowEventDetailsEvent> Events { get; set; }
   public string connections { get; set; }
   public List<IntegrationLandscapePosition> positions { get; set; }
}
