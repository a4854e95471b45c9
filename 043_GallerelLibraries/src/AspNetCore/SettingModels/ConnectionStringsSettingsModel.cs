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
    /// <summary>
    /// Set by NameConfigConnection; the config database connection then carries it as its Application Name.
    /// </summary>
    [JsonIgnore]
    public string? ApplicationName { get; set; }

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

            return string.IsNullOrWhiteSpace(ApplicationName)
                ? connectionString
                : new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(connectionString) { ApplicationName = ApplicationName }.ConnectionString;
        }
    }

    /// <summary>
    ///     The config database connection string as configured, without the Application Name.
    /// </summary>
    [JsonIgnore]
    public string GallerelConfigDatabaseConnectionStringUnnamed =>
        ConnectionStrings?.TryGetValue("GallerelConfig", out var connectionString) == true ? connectionString : string.Empty;
}
