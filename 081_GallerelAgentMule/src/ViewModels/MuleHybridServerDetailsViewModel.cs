using Gallerel.Agent.Mule.Models.Hybrid;

namespace Gallerel.Agent.Mule.ViewModels;

/// <summary>
/// View model for Mule Hybrid Server Details page.
/// </summary>
public class MuleHybridServerDetailsViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MuleHybridServerDetailsViewModel"/> class.
    /// </summary>
    /// <param name="server">The Hybrid server.</param>
    public MuleHybridServerDetailsViewModel(HybridsServer server)
    {
        // The server is kept by reference with no null check, so the caller must pass a loaded
        // server.
        Server = server;
    }

    /// <summary>
    /// Gets the Hybrid server.
    /// </summary>
    public HybridsServer Server { get; set; }
}
