using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     DisplayFieldsPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public class DisplayFieldsPanel : EditWithArtifactRenaming
{
    /// <summary>
    /// Gets the icon.
    /// </summary>
    /// <value>
    /// The icon.
    /// </value>
    public string Icon { get; set; } = "<i class=\"far fa-fw fa-bookmark\"></i>";

    /// <summary>
    /// Gets or sets the display fields modal identifier.
    /// </summary>
    /// <value>
    /// The display fields modal identifier.
    /// </value>
    public string DisplayFieldsModalId { get; set; }

    /// <summary>
    /// Gets or sets the display fields.
    /// </summary>
    /// <value>
    /// The display fields.
    /// </value>
    public string DisplayFields { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [default display fields].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [default display fields]; otherwise, <c>false</c>.
    /// </value>
    public bool DefaultDisplayFields { get; set; }

    /// <summary>
    /// Gets or sets the model.
    /// </summary>
    /// <value>
    /// The model.
    /// </value>
    public string Model { get; set; }
}
