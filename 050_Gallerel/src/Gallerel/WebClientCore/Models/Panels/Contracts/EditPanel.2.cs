namespace Gallerel.WebClientCore.Models.Panels.Contracts;

/// <summary>
///     EditPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public abstract class EditPanel : BasePanel
{
    /// <summary>
    /// Gets or sets the js manager.
    /// </summary>
    /// <value>
    /// The js manager.
    /// </value>
    public string JSManager { get; set; }

    /// <summary>
    /// Gets or sets the remove buttons action.
    /// </summary>
    /// <value>
    /// The action.
    /// </value>
    public string RemoveButtonAction { get; set; }
}
