using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     Role Edit Modal
/// </summary>
public class RoleEditModal : StandardEditModal
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is show permissions.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is show permissions; otherwise, <c>false</c>.
    /// </value>
    public bool ShowPermissions { get; set; }

    /// <summary>
    /// Set C4Diagram permissions?
    /// </summary>
    /// <value>
    ///   <c>true</c> if [use c4 diagram set permissions]; otherwise, <c>false</c>.
    /// </value>
    public bool UseC4DiagramSetPermissions { get; set; }

    /// <summary>
    /// Gets or sets the type of the view.
    /// </summary>
    /// <value>
    /// The type of the view.
    /// </value>
    public MessageViewType ViewType { get; set; }
}
