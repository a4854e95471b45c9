using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
/// StandardEditModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class StandardEditModal : EditModal
{
    /// <summary>
    /// Save and close Model?
    /// </summary>
    /// <value>
    ///   <c>true</c> if [save and close]; otherwise, <c>false</c>.
    /// </value>
    public bool SaveAndClose { get; set; }
}
