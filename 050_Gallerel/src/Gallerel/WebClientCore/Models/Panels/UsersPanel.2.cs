using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     UsersPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public class UsersPanel : EditPanel
{

    /// <summary>
    /// Gets or sets the users modal identifier.
    /// </summary>
    /// <value>
    /// The users modal identifier.
    /// </value>
    public string UsersModalId { get; set; }

    /// <summary>
    /// Gets or sets the users.
    /// </summary>
    /// <value>
    /// The users.
    /// </value>
    public string Users { get; set; }
}
