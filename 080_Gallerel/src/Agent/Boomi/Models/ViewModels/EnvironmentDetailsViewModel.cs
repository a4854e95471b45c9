namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for displaying Boomi environment details in modals
/// </summary>
public class EnvironmentDetailsViewModel
{
    /// <summary>
    /// Environment name
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Environment ID
    /// </summary>
    public string EnvironmentId { get; set; } = string.Empty;

    /// <summary>
    /// Environment classification (Production, Test, Development, etc.)
    /// </summary>
    public string Classification { get; set; } = string.Empty;

    /// <summary>
    /// Gets a value indicating whether the environment has classification information
    /// </summary>
    public bool HasClassification => !string.IsNullOrEmpty(Classification);

    /// <summary>
    /// Gets the CSS class for the classification badge based on environment classification
    /// </summary>
    public string ClassificationBadgeClass => Classification?.ToLowerInvariant() switch
    {
        "production" => "badge-danger",
        "prod" => "badge-danger",
        "test" => "badge-warning",
        "testing" => "badge-warning",
        "development" => "badge-info",
        "dev" => "badge-info",
        "staging" => "badge-secondary",
        _ => "badge-secondary"
    };

    /// <summary>
    /// Gets the CSS class for the classification icon
    /// </summary>
    public string ClassificationIconClass => Classification?.ToLowerInvariant() switch
    {
        "production" => "far fa-fw fa-star",
        "prod" => "far fa-fw fa-star",
        "test" => "far fa-fw fa-vial",
        "testing" => "far fa-fw fa-vial",
        "development" => "far fa-fw fa-code",
        "dev" => "far fa-fw fa-code",
        "staging" => "far fa-fw fa-layer-group",
        _ => "far fa-fw fa-server"
    };

    /// <summary>
    /// List of atoms linked to this environment
    /// </summary>
    public List<EnvironmentAtomItem> Atoms { get; set; } = new();

    /// <summary>
    /// Gets a value indicating whether there are any atoms
    /// </summary>
    public bool HasAtoms => Atoms.Count > 0;
}

/// <summary>
/// Represents an atom item in environment details view
/// </summary>
public class EnvironmentAtomItem
{
    /// <summary>
    /// Atom ID
    /// </summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Atom name
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Current atom status (ONLINE OFFLINE PAUSED etc.)
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Host name where atom is installed
    /// </summary>
    public string HostName { get; set; } = string.Empty;

    /// <summary>
    /// Current version of the atom
    /// </summary>
    public string CurrentVersion { get; set; } = string.Empty;

    /// <summary>
    /// Gets the CSS class for the status badge
    /// </summary>
    public string StatusBadgeClass => Status?.ToUpperInvariant() switch
    {
        "ONLINE" => "badge-success",
        "OFFLINE" => "badge-danger",
        "PAUSED" => "badge-warning",
        _ => "badge-secondary"
    };

    /// <summary>
    /// Gets the CSS class for the status icon
    /// </summary>
    public string StatusIconClass => Status?.ToUpperInvariant() switch
    {
        "ONLINE" => "far fa-fw fa-check-circle",
        "OFFLINE" => "far fa-fw fa-times-circle",
        "PAUSED" => "far fa-fw fa-pause-circle",
        _ => "far fa-fw fa-question-circle"
    };
}
