namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for displaying details of a specific Boomi atom.
/// </summary>
public class AtomDetailsViewModel
{
    /// <summary>
    /// Gets or sets the unique Boomi atom ID.
    /// </summary>
    public string AtomId { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the display name of the atom.
    /// </summary>
    public string AtomName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the current status of the atom (ONLINE, OFFLINE, ERROR, etc.).
    /// </summary>
    public string Status { get; set; } = string.Empty;

    /// <summary>
    /// Gets the uppercase status for Bootstrap badge styling.
    /// </summary>
    public string StatusUpper => !string.IsNullOrEmpty(Status) ? Status.ToUpper() : "UNKNOWN";

    /// <summary>
    /// Gets the Bootstrap CSS class for the status badge.
    /// </summary>
    public string StatusBadgeClass
    {
        // Recomputed from Status on every read, and nothing is cached.
        get
        {
            // The comparison is lowercase, so "ONLINE" and "Online" both give badge-success. A
            // null or empty Status maps to badge-primary, the same as "unknown", which matches the
            // UNKNOWN fallback in StatusUpper. Any unlisted value falls through to
            // badge-secondary, so a new status needs its own arm to get another colour.
            return (Status?.ToLower() ?? "") switch
            {
                "online" => "badge-success",
                "offline" or "error" => "badge-danger",
                "warning" => "badge-warning",
                "unknown" or "" => "badge-primary",
                _ => "badge-secondary"
            };
        }
    }

    /// <summary>
    /// Gets or sets the Boomi atom type (CLOUD, ATOM, MOLECULE, CLOUD_ATTACHMENT, etc.).
    /// </summary>
    public string AtomType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the host name where the atom is running.
    /// </summary>
    public string HostName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the environment name where the atom is deployed.
    /// </summary>
    public string EnvironmentName { get; set; } = "No environment";

    /// <summary>
    /// Gets or sets the date the atom was installed (ISO 8601 format).
    /// </summary>
    public string DateInstalled { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the current Boomi version running on the atom.
    /// </summary>
    public string CurrentVersion { get; set; } = string.Empty;
}
