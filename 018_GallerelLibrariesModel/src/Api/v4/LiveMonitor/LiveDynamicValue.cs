using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.LiveMonitor;

/// <summary>
/// Holds Live Dynamic Value
/// </summary>
public partial class LiveDynamicValue
{
    /// <summary>
    /// ResourceDynamicValue.ResourceDynamicValueId
    /// </summary>
    public int ResourceDynamicValueId { get; set; }

    /// <summary>
    /// <see cref="ResourceDynamicValue.Value"/>
    /// </summary>
    public string Value { get; set; }
}
