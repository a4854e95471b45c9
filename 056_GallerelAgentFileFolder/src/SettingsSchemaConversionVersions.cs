/*
 * Defines the settings schema version strings as constants and builds two lookup sets from them.
 */
using System.Collections.Generic;

namespace Gallerel.Agent.FileFolder;

/// <summary>
/// Known settings schema/version markers used by the File folder Agent configuration handling.
/// </summary>
public static class SettingsSchemaConversionVersions
{
    public const string OldSettingsVersion = "2.3";
    public const string AppsettingsVersionToMigrate = "3.0.0";
    public const string MigratedAppsettingsVersion = "3.0.1";
    public const string LazyLoadSchemaVersion = "3.0.2";
    public const string SerilogPathSchemaVersion = "3.0.3";
    public const string SettingsEncryptionVersion = "9.0.0";
    public const string HighestVersion = "9.0.0";
    /// <summary>
    /// Alias of MigratedAppsettingsVersion with different capitalisation, so both names yield
    /// "3.0.1".
    /// </summary>
    public const string MigratedAppSettingsVersion = MigratedAppsettingsVersion;

    public static readonly HashSet<string> AcceptedMigrationVersions =
        new()
        {
            AppsettingsVersionToMigrate
        };

    /// <summary>
    /// Holds both "2.3" and "2.3.0", so an old marker matches whether or not it has a trailing
    /// ".0"; the default string comparer is ordinal and case-sensitive.
    /// </summary>
    public static readonly HashSet<string> AcceptedOldSettingsVersions =
        new()
        {
            OldSettingsVersion,
            $"{OldSettingsVersion}.0"
        };
}
