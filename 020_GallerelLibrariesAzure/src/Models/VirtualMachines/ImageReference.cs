namespace Gallerel.Libraries.Azure.Models.VirtualMachines;

using Newtonsoft.Json;

/// <summary>
/// Other properties bind by their exact lower-case key names.
/// </summary>
public class ImageReference
{
    [JsonProperty("exactVersion")]
    public string ExactVersion { get; set; }

    [JsonProperty("publisher")]
    public string Publisher { get; set; }

    [JsonProperty("offer")]
    public string Offer { get; set; }

    [JsonProperty("sku")]
    public string SKU { get; set; }

    /// <summary>
    /// The mapped key is the standard lower-case version key, so Version binds to a JSON key
    /// spelled exactly that way.
    /// </summary>
    [JsonProperty("version")]
    public string Version { get; set; }
}
