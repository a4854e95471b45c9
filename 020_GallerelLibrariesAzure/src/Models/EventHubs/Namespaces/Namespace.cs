using Newtonsoft.Json;
using Gallerel.Libraries.Azure.Models.Base;

namespace Gallerel.Libraries.Azure.Models.EventHubs.Namespaces;

/// <summary>
/// POCO for Namespace.
/// </summary>
/// <seealso cref="Gallerel.Libraries.Azure.Models.Base.AzureResource" />
public class Namespace : AzureResource
{
    /// <summary>
    /// Gets or sets the SKU.
    /// </summary>
    [JsonProperty("sku")]
    public SKU SKU { get; set; }

    /// <summary>
    /// Gets or sets the properties.
    /// </summary>
    [JsonProperty("properties")]
    public NamespaceProperties Properties { get; set; }
}
