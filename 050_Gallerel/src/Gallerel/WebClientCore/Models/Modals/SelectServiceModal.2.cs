using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     SelectServiceModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.EditRepositoryItemModal" />
public class SelectServiceModal : EditRepositoryItemModal, IRepositoryItemViewModel
{
    /// <summary>
    /// Gets or sets a value indicating whether this instance is filters disabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is filters disabled; otherwise, <c>false</c>.
    /// </value>
    public bool FiltersDisabled { get; set; }
}
