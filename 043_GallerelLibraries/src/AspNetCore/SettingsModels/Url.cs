using System.Text.Json.Serialization;
using Microsoft.Extensions.Configuration;

namespace Gallerel.Libraries.AspNetCore.SettingsModels;

/// <summary>
///     Model for storing Endpoint value.
/// </summary>
public class Url
{
    /// <summary>
    ///     Gets or sets the URL.
    /// </summary>
    [ConfigurationKeyName("0")]
    [JsonPropertyName("0")]
    public string? _0 { get; set; }
}
