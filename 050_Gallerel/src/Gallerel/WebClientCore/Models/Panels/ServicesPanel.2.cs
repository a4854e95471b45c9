using Gallerel.WebClientCore.Models.Panels.Contracts;

namespace Gallerel.WebClientCore.Models.Panels;

/// <summary>
///     ServicesPanel
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Panels.Contracts.BasePanel" />
public class ServicesPanel : EditWithArtifactRenaming
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServicesPanel" /> class.
    /// </summary>
    public ServicesPanel()
    {
        // These match the property defaults. All three flags start off until a view sets them.
        HideSystem = false;
        ReadOnly = false;
        VisibleInSearch = false;
    }

    /// <summary>
    /// Gets or sets the services modal identifier.
    /// </summary>
    /// <value>
    /// The services modal identifier.
    /// </value>
    public string ServicesModalId { get; set; }

    /// <summary>
    /// Gets or sets the services.
    /// </summary>
    /// <value>
    /// The services.
    /// </value>
    public string Services { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [visible in search].
    /// </summary>
    /// <value>
    /// <c>true</c> if [visible in search]; otherwise, <c>false</c>.
    /// </value>
    public bool VisibleInSearch { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="ServicesPanel" /> is readonly.
    /// </summary>
    /// <value>
    ///   <c>true</c> if readonly; otherwise, <c>false</c>.
    /// </value>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether [hide system].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [hide system]; otherwise, <c>false</c>.
    /// </value>
    public bool HideSystem { get; set; }

    /// <summary>
    /// Gets or sets the edit service manager.
    /// </summary>
    /// <value>
    /// The edit service manager.
    /// </value>
    public string EditServiceManager { get; set; }
}
