using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     Monitoring agent modal dialog
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.BaseModal" />
public class MonitoringAgentConfirmModal : BaseModal
{

    /// <summary>
    /// Gets or sets the ng model.
    /// </summary>
    /// <value>
    /// The ng model.
    /// </value>
    public string NgModel { get; set; }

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
