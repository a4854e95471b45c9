namespace Gallerel.Libraries.Model.Api.v4.LiveMonitor;

/// <summary>
/// Holds <see cref="LiveDynamicValuesCount"/> count.
/// </summary>
public partial class LiveDynamicValuesCount
{
    /// <summary>
    /// <see cref="ResourceDynamicValue.ResourceDynamicValueId"/>
    /// </summary>
    public int ResourceDynamicValueId { get; set; }

    /// <summary>
    /// Number of <see cref="ResourceDynamicValue.Values"/> available for lookup.
    /// </summary>
    public int TotalNumberOfValues { get; set; }
}
