/*
 * Holds the named connection strings, marked [Protect], and exposes the DefaultConnection entry as
 * a read-only, non-serialized shortcut.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Database.Settings;

/// <summary>
/// Model class containing connection strings information.
/// </summary>
[SettingsSection("ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    /// Connection string to the database.
    /// </summary>
    [Protect]
    public Dictionary<string, string> ConnectionStrings { get; set; }

    [JsonIgnore]
    public string DefaultConnection 
    {
        get 
        { 
            // The lookup needs ConnectionStrings to be set. A missing key gives string.Empty,
            // never null.
            if (!ConnectionStrings.TryGetValue("DefaultConnection", out var connectionString))
            {
                return string.Empty;
            }

            return connectionString;
        }
    }
}
