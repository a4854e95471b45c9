using Gallerel.Agent.Mule.Models.Hybrid;

namespace Gallerel.Agent.Mule.ViewModels;

/// <summary>
/// View model for Mule Hybrid Application Details page.
/// </summary>
public class MuleHybridApplicationDetailsViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MuleHybridApplicationDetailsViewModel"/> class.
    /// </summary>
    /// <param name="application">The Hybrid application.</param>
    /// <param name="serverName">The server name.</param>
    /// <param name="flows">The list of flows belonging to this application.</param>
    public MuleHybridApplicationDetailsViewModel(HybridsApplication application, string serverName, List<HybridsFlow> flows)
    {
        // Arguments are stored as given, with no null check, so callers must pass a non-null
        // application or the page will fail when it reads from it.
        Application = application;
        ServerName = serverName;
        // The list is kept by reference, so later changes the caller makes to it also show up on
        // the page.
        Flows = flows;
    }

    /// <summary>
    /// Gets the Hybrid application.
    /// </summary>
    public HybridsApplication Application { get; set; }

    /// <summary>
    /// Gets the server name.
    /// </summary>
    public string ServerName { get; set; }

    /// <summary>
    /// Gets the list of flows belonging to this application.
    /// </summary>
    public List<HybridsFlow> Flows { get; set; }

    /// <summary>
    /// Gets the application's message count, error count and response time over the last hour.
    /// </summary>
    public HybridPerformanceMetrics? Metrics { get; set; }
}
