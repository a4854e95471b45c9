namespace Gallerel.WebClientCore.Models.Modals.Contracts;

/// <summary>
///     EditModal
/// </summary>
public abstract class EditModal : BaseModal, IEditModal, IBaseModel
{
    /// <summary>
    /// Gets or sets the js manager.
    /// </summary>
    /// <value>
    /// The js manager.
    /// </value>
    public string JSManager { get; set; }

    /// <summary>
    /// Gets or sets the controller.
    /// </summary>
    /// <value>
    /// The controller.
    /// </value>
    public string NgController { get; set; }
}
