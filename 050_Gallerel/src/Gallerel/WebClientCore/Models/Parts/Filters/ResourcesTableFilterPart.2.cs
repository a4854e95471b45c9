using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters;

/// <summary>
///     Resource Table Filter partial
/// </summary>
public class ResourcesTableFilterPart : BaseFilterPart
{

    /// <summary>
    /// Gets or sets the Director suffix.
    /// </summary>
    /// <value>
    /// The Director suffix.
    /// </value>
    public string SelectDirectorSuffix { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value indicating whether [show text filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show text filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowTextFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show monitor agent filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show monitor agent filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowMonitorAgentFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show category filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show category filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowCategoryFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show application filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show application filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowApplicationFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show status code filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show status code filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowStatusCodeFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show auto healing state filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show auto healing state filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowAutoHealingStateFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show include deleted filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show include deleted filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowIncludeDeletedFilter { get; set; } = true;

    /// <summary>
    /// Gets or sets a value indicating whether [show custom meta data filter].
    /// </summary>
    /// <value>
    ///   <c>true</c> if [show custom meta data filter]; otherwise, <c>false</c>.
    /// </value>
    public bool ShowCustomMetaDataFilter { get; set; } = true;
}
