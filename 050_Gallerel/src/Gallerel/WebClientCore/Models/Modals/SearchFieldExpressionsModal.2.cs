using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
/// SearchFieldExpressionsModal
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.EditModal" />
public class SearchFieldExpressionsModal : EditModal
{
    /// <summary>
    /// Gets or sets the confirm click.
    /// </summary>
    /// <value>
    /// The confirm click.
    /// </value>
    public string ConfirmClick { get; set; }

    /// <summary>
    /// Gets or sets the cancel click.
    /// </summary>
    /// <value>
    /// The cancel click.
    /// </value>
    public string CancelClick { get; set; }
}
