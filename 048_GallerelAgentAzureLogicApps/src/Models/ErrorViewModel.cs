namespace Gallerel.Agent.AzureLogicApps.Models;

/// <summary>
/// The error page's model; the diagnostics route names it to find the agent's own assembly.
/// </summary>
public class ErrorViewModel
{
    public string? RequestId { get; set; }
}
