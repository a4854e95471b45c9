namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Model for Logic App Ligth informaiton
/// </summary>
public class LogicAppLightViewModel
{
    /// <summary>
    /// AzureResourceId of Logic App
    /// </summary>
    public string? AzureResourceId { get; set; }

    /// <summary>
    /// Name of Logic App
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// Logic App Type
    /// </summary>
    public LogicAppsType Type { get; set; }

    /// <summary>
    /// The location
    /// </summary>
    public string? Location { get; internal set; }
}
