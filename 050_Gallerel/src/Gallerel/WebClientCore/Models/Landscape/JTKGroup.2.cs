using Newtonsoft.Json;

namespace Gallerel.WebClientCore.Models.Landscape;

/// <summary>
///     JTKGroup
/// </summary>
/// <seealso cref="Gallerel.WebClientCore.Models.Landscape.JTKBase" />
public class JTKGroup : JTKBase
{
    /// <summary>
    /// Gets or sets the height.
    /// </summary>
    /// <value>
    /// The height.
    /// </value>
    [JsonProperty(PropertyName = "h", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int Height { get; set; }

    /// <summary>
    /// Gets or sets the width.
    /// </summary>
    /// <value>
    /// The width.
    /// </value>
    [JsonProperty(PropertyName = "w", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int Width { get; set; }

    /// <summary>
    /// Gets or sets the number of services.
    /// </summary>
    /// <value>
    /// The number of services.
    /// </value>
    [JsonProperty(PropertyName = "servicesCount")]
    public int ServicesCount { get; set; }

    /// <summary>
    /// Gets or sets the number of contracts.
    /// </summary>
    /// <value>
    /// The number of contracts.
    /// </value>
    [JsonProperty(PropertyName = "contractsCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int? ContractsCount { get; set; }

    /// <summary>
    /// Gets or sets the number of integrations.
    /// </summary>
    /// <value>
    /// The number of integrations.
    /// </value>
    [JsonProperty(PropertyName = "integrationsCount", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public int? IntegrationsCount { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this <see cref="JTKGroup" /> is collapsed.
    /// </summary>
    /// <value>
    ///   <c>true</c> if collapsed; otherwise, <c>false</c>.
    /// </value>
    [JsonProperty(PropertyName = "collapsed", DefaultValueHandling = DefaultValueHandling.Ignore)]
    public bool Collapsed { get; set; }
}
