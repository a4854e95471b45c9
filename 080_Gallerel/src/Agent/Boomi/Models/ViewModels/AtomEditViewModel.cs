namespace Gallerel.Agent.Boomi.Models.ViewModels;

/// <summary>
/// View model for editing Boomi atom management settings (purge history and force restart).
/// </summary>
public class AtomEditViewModel
{
    /// <summary>
    /// Gets or sets the atom display name (readonly reference for UI display).
    /// </summary>
    public string AtomName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the number of days to retain execution history (purge functionality).
    /// </summary>
    public long PurgeHistoryDays { get; set; }

    /// <summary>
    /// Gets or sets whether to purge execution history immediately.
    /// </summary>
    public bool PurgeImmediate { get; set; }

    /// <summary>
    /// Gets the HTML checked attribute value for the purgeImmediate checkbox.
    /// Returns "checked" if true, otherwise empty string for HTML rendering.
    /// </summary>
    public string PurgeImmediateChecked => PurgeImmediate ? "checked" : "";

    /// <summary>
    /// Gets or sets the grace period in seconds before force restart (force restart functionality).
    /// </summary>
    public long ForceRestartTime { get; set; }
}
