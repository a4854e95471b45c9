namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// Represents the environment view model for table display.
/// </summary>
public class EnvironmentViewModel
{
    /// <summary>
    /// Gets or sets the environment ID.
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment type.
    /// </summary>
    public string Type { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment classification (e.g., Production, Test).
    /// </summary>
    public string Classification { get; set; } = string.Empty;
}
