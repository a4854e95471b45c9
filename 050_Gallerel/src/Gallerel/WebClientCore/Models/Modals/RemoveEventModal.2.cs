using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
/// Remove Event confirm modal dialog
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.BaseModal" />
public class RemoveEventModal : BaseModal
{
    /// <summary>
    /// Gets or sets the remove modal identifier.
    /// </summary>
    /// <value>
    /// The remove modal identifier.
    /// </value>
    public string RemoveModalId { get; set; }

    /// <summary>
    /// Gets or sets the gallerel identifier.
    /// </summary>
    /// <value>
    /// The gallerel identifier.
    /// </value>
    public long GallerelId { get; set; }

    /// <summary>
    /// Gets or sets the yes click.
    /// </summary>
    /// <value>
    /// The yes click.
    /// </value>
    public string YesClick { get; set; }

    /// <summary>
    /// Gets or sets the no click.
    /// </summary>
    /// <value>
    /// The no click.
    /// </value>
    public string NoClick { get; set; }
}
