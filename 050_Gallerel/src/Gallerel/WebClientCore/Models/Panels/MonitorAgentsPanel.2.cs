using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     MonitorAgentsPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public class MonitorAgentsPanel : EditWithArtifactRenaming
{
    /// <summary>
    /// Gets or sets the sources modal identifier.
    /// </summary>
    /// <value>
    /// The sources modal identifier.
    /// </value>
    public string SourcesModalId { get; set; }

    /// <summary>
    /// Gets or sets the sources.
    /// </summary>
    /// <value>
    /// The sources.
    /// </value>
    public string Sources { get; set; }
}
