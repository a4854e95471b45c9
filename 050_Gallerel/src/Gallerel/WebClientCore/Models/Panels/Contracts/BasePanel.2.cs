namespace Gallerel.WebClientCore.Models.Panels.Contracts;

/// <summary>
///     Base panel
/// </summary>
/// <seealso cref="System.Object" />
public abstract class BasePanel
{
    /// <summary>
    /// Gets or sets the title.
    /// </summary>
    /// <value>
    /// The title.
    /// </value>
    public string Title { get; set; }

    /// <summary>
    /// Gets or sets the panel ng show.
    /// </summary>
    /// <value>
    /// The panel ng show.
    /// </value>
    public string PanelNgShow { get; set; }

    /// <summary>
    /// Gets or sets the position.
    /// </summary>
    /// <value>
    /// The position.
    /// </value>
    public PanelPosition Position { get; set; }
}
