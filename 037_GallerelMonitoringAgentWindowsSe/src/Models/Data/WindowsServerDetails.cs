namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

/// <summary>
/// Carries only a preformatted text summary, with no structured fields.
/// </summary>
public class WindowsServerDetails
{
    /// <summary>
    /// Provides a readable, formatted summary of OS and hardware details.
    /// </summary>
    public string Description { get; set; }
}
