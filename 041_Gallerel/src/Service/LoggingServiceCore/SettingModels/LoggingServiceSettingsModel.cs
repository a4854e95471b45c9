using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Service.LoggingServiceCore.SettingModels;

/// <summary>
/// Order controls where this section is placed relative to other sections when settings are
/// serialized.
/// </summary>
[SettingsSection("LoggingServiceSettings", Order = 1)]
public class LoggingServiceSettingsModel
{
    /// <summary>
    /// How often (in hours) the LoggingServiceCore Windows service should check if the database needs to be updated.
    /// This updates the database and checks database health.
    /// </summary>
    public int CreateDatabaseInterval { get; set; }

    /// <summary>
    /// (Optional) The version number of the DACPAC, used by the Synchronize-GallerelLoggingDatabase script.
    /// If specified, the script will apply this version of the DACPAC instead of the latest available version.
    /// </summary>
    public string DacpacPath { get; set; } = default!;
}
