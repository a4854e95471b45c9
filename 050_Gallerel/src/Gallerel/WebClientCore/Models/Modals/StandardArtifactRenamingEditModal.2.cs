using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     StandardArtifactRenamingEditModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class StandardArtifactRenamingEditModal : StandardEditModal
{
    /// <summary>
    /// Initializes a new instance of the <see cref="StandardArtifactRenamingEditModal" /> class.
    /// </summary>
    public StandardArtifactRenamingEditModal()
    {
        // An empty prefix leaves names and ids unprefixed when views concatenate it. Null is
        // avoided.
        NameIdPrefix = string.Empty;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [artifact renaming].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [artifact renaming]; otherwise, <c>false</c>.
    /// </value>
    public bool ArtifactRenaming { get; set; }

    /// <summary>
    /// Gets or sets the name id prefix.
    /// </summary>
    /// <value>
    /// The name id prefix.
    /// </value>
    public string NameIdPrefix { get; set; }
}
