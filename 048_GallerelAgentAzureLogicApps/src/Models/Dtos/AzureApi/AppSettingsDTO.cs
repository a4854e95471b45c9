/*
 * Deserializes an app settings resource and derives the resource group and subscription from the
 * slash-separated segments of its Id. It also exposes one named entry of its Properties dictionary
 * as a property.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi;
/// <summary>
/// Represents the AppSettingsDTO.
/// </summary>
public class AppSettingsDTO
{
    /// <summary>
    /// Gets or sets the Id.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; }

    /// <summary>
    /// Gets or sets the Name.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the Type.
    /// </summary>
    [JsonPropertyName("type")]
    public string Type { get; set; }

    /// <summary>
    /// Gets or sets the Location.
    /// </summary>
    [JsonPropertyName("location")]
    public string Location { get; set; }

    /// <summary>
    /// Gets or sets the Tags.
    /// </summary>
    [JsonPropertyName("tags")]
    public Dictionary<string, string> Tags { get; set; }

    /// <summary>
    /// Gets or sets the Kind.
    /// </summary>
    [JsonPropertyName("kind")]
    public string Kind { get; set; }

    public string ResourceGroupName
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
            {
                var items = this.Id.Split('/');
                // An Id such as "/subscriptions/abc/resourceGroups/rg1/providers/..." splits into
                // "", "subscriptions", "abc", "resourceGroups", "rg1", so index 4 is "rg1" and
                // index 2 is "abc". An Id that has a slash but fewer than five segments throws
                // here.
                return items[4];
            }

            return null;

        }
    }

    public string SubscriptionId
    {
        get
        {
            if (!string.IsNullOrWhiteSpace(this.Id) && this.Id.Contains("/"))
            {
                var items = this.Id.Split('/');
                return items[2];
            }
            // An Id with no slash is returned as it stands, while ResourceGroupName gives null in
            // the same case.
            return this.Id;
        }
    }

    /// <summary>
    /// Reads null when the key is missing, and the setter adds the key or overwrites it. This
    /// property and the two derived ones are public and carry no JsonIgnore, so they are also
    /// written out on serialization.
    /// </summary>
    public string APPINSIGHTS_INSTRUMENTATIONKEY
    {
        get
        {
            if (this.Properties.ContainsKey("APPINSIGHTS_INSTRUMENTATIONKEY"))
            {
                return this.Properties["APPINSIGHTS_INSTRUMENTATIONKEY"];
            }
            return null;
        }
        set
        {
            if (this.Properties.ContainsKey("APPINSIGHTS_INSTRUMENTATIONKEY"))
            {
                this.Properties["APPINSIGHTS_INSTRUMENTATIONKEY"] = value;
            }
            else
            {
                this.Properties.Add("APPINSIGHTS_INSTRUMENTATIONKEY", value);
            }
        }
    }

    [JsonPropertyName("properties")]
    public Dictionary<string, string> Properties { get; set; } = [];
}
