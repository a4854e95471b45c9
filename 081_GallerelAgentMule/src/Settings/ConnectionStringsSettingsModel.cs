using System.Text.Json.Serialization;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Mule.Settings;

/// <summary>
/// Settings section for ConnectionStrings.
/// </summary>
[SettingsSection("ConnectionStrings", RootObject = true, Order = 10)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    /// Gets or sets the connection strings dictionary.
    /// </summary>
    [Protect]
    public Dictionary<string, string> ConnectionStrings { get; set; } = new();

    /// <summary>
    /// Gets the default connection string. This is a convenience property.
    /// </summary>
    [JsonIgnore]
    public string DefaultConnection => ConnectionStrings.TryGetValue("DefaultConnection", out var connString) ? connString : string.Empty;
}
