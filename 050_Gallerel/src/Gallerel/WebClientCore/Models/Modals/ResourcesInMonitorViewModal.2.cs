using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     ResourcesInMonitorViewModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class ResourcesInMonitorViewModal : StandardEditModal
{
    /// <summary>
    /// Gets or sets the permitted create or modify.
    /// </summary>
    /// <value>
    /// The permitted create or modify.
    /// </value>
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }
}
