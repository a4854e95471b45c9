using System.Text.Json.Serialization;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Libraries.AspNetCore.SettingModels;

/// <summary>
///     Model for storing connection strings defined in AppSettings.json file.
/// </summary>
[SettingsSection("ConnectionStrings", Order = 100, RootObject = true)]
public class ConnectionStringsSettingsModel
{
    /// <summary>
    ///     Gets or sets the connection strings.
    /// </summary>
    [Protect]
    public Dictionary<string, string>? ConnectionStrings { get; set; }

    /// <summary>
    ///     Gets the connection string of the source Data Store, eg. Gallerel.Config.
    /// </summary>
    [JsonIgnore]
    public string GallerelConfigDatabaseConnectionString
    {
        get
        {
            // Returns empty rather than null when the section or key is missing, so callers test
            // for empty string.
            if (ConnectionStrings?.TryGetValue("GallerelConfig", out var connectionString) != true)
            {
                return string.Empty;
            }

            return connectionString;
        }
    }
}
