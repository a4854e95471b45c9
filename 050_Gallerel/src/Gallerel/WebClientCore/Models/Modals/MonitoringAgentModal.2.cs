using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals;

/// <summary>
///     Monitoring agent modal dialog
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Modals.Contracts.BaseModal" />
public class MonitoringAgentModal : EditModal
{

    /// <summary>
    /// Gets or sets the name of the ng model.
    /// </summary>
    /// <value>
    /// The name of the ng model.
    /// </value>
    public string NgModel { get; set; }
}
