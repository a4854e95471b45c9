using System.Text.Json.Serialization;

namespace Gallerel.Libraries.AspNetCore.SettingsModels;

/// <summary>
/// Model for storing generic service Endpoints.
/// </summary>
public class EndPoint
{
    /// <summary>
    /// Gets or sets the http endpoint.
    /// </summary>
    [JsonPropertyName("http")]
    public Url? Http { get; set; }
}
