using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     AlarmPluginsPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public class AlarmPluginsPanel : EditPanel
{

    /// <summary>
    /// Gets or sets the alarm plugins modal identifier.
    /// </summary>
    /// <value>
    /// The alarm plugins modal identifier.
    /// </value>
    public string AlarmPluginsModalId { get; set; }

    /// <summary>
    /// Gets or sets the alarm plugins.
    /// </summary>
    /// <value>
    /// The alarm plugins.
    /// </value>
    public string AlarmPlugins { get; set; }
}
