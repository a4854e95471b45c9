/*
 * Root settings section that maps names to connection strings.
 */
using System.Text.Json.Serialization;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue.Settings;

[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    [Protect]
    public Dictionary<string, string> ConnectionStrings { get; set; } = new();

    /// <summary>
    /// Returns an empty string when no "DefaultConnection" key exists. JsonIgnore keeps this
    /// derived value out of serialized output.
    /// </summary>
    [JsonIgnore] public string DefaultConnection => ConnectionStrings.TryGetValue("DefaultConnection", out var value) ? value : string.Empty;
}
