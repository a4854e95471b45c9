using Gallerel.Agent.Mule.Models.Hybrid;

namespace Gallerel.Agent.Mule.ViewModels;

/// <summary>
/// View model for Mule Hybrid Flow Details page.
/// </summary>
public class MuleHybridFlowDetailsViewModel
{
    /// <summary>
    /// Initializes a new instance of the <see cref="MuleHybridFlowDetailsViewModel"/> class.
    /// </summary>
    /// <param name="flow">The Hybrid flow.</param>
    /// <param name="applicationName">The application name.</param>
    public MuleHybridFlowDetailsViewModel(HybridsFlow flow, string applicationName)
    {
        // Flow and application name are stored as given; nothing checks that the flow belongs to
        // the named application.
        Flow = flow;
        ApplicationName = applicationName;
    }

    /// <summary>
    /// Gets the Hybrid flow.
    /// </summary>
    public HybridsFlow Flow { get; set; }

    /// <summary>
    /// Gets the application name.
    /// </summary>
    public string ApplicationName { get; set; }
}
