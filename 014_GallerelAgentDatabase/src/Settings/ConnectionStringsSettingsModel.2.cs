/*
 * Holds the named connection strings as the root object of the "ConnectionStrings" section, and
 * exposes the "DefaultConnection" entry as a read-only shortcut that is not serialized.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings;

[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    [Protect]
    public Dictionary<string, string> ConnectionStrings { get; set; }

    /// <summary>
    /// Default connection string.  ---   Not stored in JSON
    /// </summary>
    [JsonIgnore]
    public string DefaultConnection
    {
        get
        {
            // Returns an empty string when the key is absent. ConnectionStrings must be set first,
            // because it has no initializer and TryGetValue is called on it directly.
            if (ConnectionStrings.TryGetValue("DefaultConnection", out var connection))
                return connection;
            else
                return string.Empty;
        }
    }
}
