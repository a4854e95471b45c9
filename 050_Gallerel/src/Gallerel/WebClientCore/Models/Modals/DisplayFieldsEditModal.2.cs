using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     DisplayFieldsEditModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.BaseModal" />
public class DisplayFieldsEditModal : StandardArtifactRenamingEditModal
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DisplayFieldsEditModal" /> class.
    /// </summary>
    public DisplayFieldsEditModal()
    {
        // The base constructor runs first and already sets this, so the value stays the empty
        // string.
        NameIdPrefix = string.Empty;
    }

    /// <summary>
    /// Gets or sets a value indicating whether [disable reordering].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [disable reordering]; otherwise, <c>false</c>.
    /// </value>
    public bool DisableReordering { get; set; }
}
