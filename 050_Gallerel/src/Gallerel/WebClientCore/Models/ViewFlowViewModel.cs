/*
 * Lists of integrations, services, contracts, systems, end points, message types and flow events,
 * plus connection and position data, for a flow view.
 */
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models;

public class ViewFlowViewModel
{
    /// <summary>
    /// Every list starts empty so views can loop without null checks. The connections string and
    /// the positions list are not set here and stay null until assigned.
    /// </summary>
    public ViewFlowViewModel()
    {
        this.Integrations = new List<Integration>();
        this.Services = new List<Service>();
        this.Contracts = new List<Contract>();
        this.Systems = new List<Libraries.Model.Config.System>();
        this.EndPoints = new List<EndPoint>();
        this.MessageTypes = new List<MessageType>();
        this.Events = new List<FlowEventDetailsEvent>();

    }

    public List<Integration> Integrations { get; set; }
    public List<Service> Services { get; set; }
    public List<Contract> Contracts { get; set; }
    public List<Libraries.Model.Config.System> Systems { get; set; }
    public List<EndPoint> EndPoints { get; set; }
    public List<MessageType> MessageTypes { get; set; }
    public List<FlowEventDetailsEvent> Events { get; set; }

    public string? connections { get; set; }
    public List<IntegrationLandscapePosition>? positions { get; set; }
    
}
