/*
 * Bundles one integration with the services, contracts, systems, end points and message types
 * around it, plus three strings for the landscape page.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class IntegrationLandscapeViewModel
{
    /// <summary>
    /// The constructor fills every object and list with an empty instance, so views can read or
    /// loop over them without null checks. This holds unless a caller assigns null later.
    /// </summary>
    public IntegrationLandscapeViewModel()
    {
        this.Integration = new Integration();
        this.Services = new List<Service>();
        this.Contracts = new List<Contract>();
        this.Systems = new List<Libraries.Model.Config.System>();
        this.EndPoints = new List<EndPoint>();
        this.MessageTypes = new List<MessageType>();
    }

    public Integration Integration { get; set; }
    public List<Service> Services { get; set; }
    public List<Contract> Contracts { get; set; }
    public List<Libraries.Model.Config.System> Systems { get; set; }
    public List<EndPoint> EndPoints { get; set; }
    public List<MessageType> MessageTypes { get; set; }

    /// <summary>
    /// These three are plain strings that are not parsed here, and they stay null until a caller
    /// sets them.
    /// </summary>
    public string? systemGroups { get; set; }
    public string? repositoryItems { get; set; }
    public string? JsPlumbJson { get; set; }
}
