using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     EditRepositoryItemModal
/// </summary>
public class EditRepositoryItemModal : EditModal, IRepositoryItemViewModel
{
    /// <summary>
    /// Gets or sets the permitted create or modify.
    /// </summary>
    /// <value>
    /// The permitted create or modify.
    /// </value>
    public PermittedCreateOrModify PermittedCreateOrModify { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [use save and close].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [use save and close]; otherwise, <c>false</c>.
    /// </value>
    public bool UseSaveAndClose { get; set; }
}
