using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     ActiveDirectoryGroupsPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public class ActiveDirectoryGroupsPanel : EditWithArtifactRenaming
{

    /// <summary>
    /// Gets or sets the active directory groups modal identifier.
    /// </summary>
    /// <value>
    /// The active directory groups modal identifier.
    /// </value>
    public string ActiveDirectoryGroupsModalId { get; set; }

    /// <summary>
    /// Gets or sets the active directory groups.
    /// </summary>
    /// <value>
    /// The active directory groups.
    /// </value>
    public string ActiveDirectoryGroups { get; set; }
}
