namespace Gallerel.Agent.NonEvents.Models.ViewModels;

/// <summary>
/// A rendering-ready preview of synthetic log events run through an ACK/NAK matching
/// configuration.
/// </summary>
public class AckNakSegmentsPreviewViewModel
{
    /// <summary>The page title.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>The name of the monitored log view being simulated.</summary>
    public string LogViewName { get; set; } = string.Empty;

    /// <summary>The scenarios of the preview.</summary>
    public List<SegmentsReportScenario> Scenarios { get; set; } = [];
}
