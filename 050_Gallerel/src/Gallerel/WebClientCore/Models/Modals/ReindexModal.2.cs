using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
/// Reindex confirm modal dialog
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.BaseModal" />
public class ReindexModal : EditModal
{
    /// <summary>
    /// Gets a value indicating whether this instance is only for Search Fields.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is only for Search Fields; otherwise, <c>false</c>.
    /// </value>
    public bool ForSearchFields { get; set; }

    /// <summary>
    /// Gets a value indicating whether this instance is only for message types.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is only for message types; otherwise, <c>false</c>.
    /// </value>
    public bool ForMessageTypes { get; set; } = true;
}
