namespace Gallerel.WebClientCore.Models.Panels.Contracts;

/// <summary>
///     EditPanelWithArtifactRenaming
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public abstract class EditWithArtifactRenaming : BasePanel
{
    /// <summary>
    /// Gets or sets the js manager.
    /// </summary>
    /// <value>
    /// The js manager.
    /// </value>
    public string JSManager { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is read only.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is read only; otherwise, <c>false</c>.
    /// </value>
    public bool IsReadOnly
    {
        get
        {
            // The panel is read-only when no JS manager is set, including when it is whitespace.
            return string.IsNullOrWhiteSpace(JSManager);
        }
    }

    /// <summary>
    /// Gets or sets the remove buttons action.
    /// </summary>
    /// <value>
    /// The action.
    /// </value>
    public string RemoveButtonAction { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [artifact renaming].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [artifact renaming]; otherwise, <c>false</c>.
    /// </value>
    public bool ArtifactRenaming { get; set; }
}
