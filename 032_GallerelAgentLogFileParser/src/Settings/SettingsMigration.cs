using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Libraries.SettingsProtection;
using System.Security.Cryptography;
using System.Text.Json;

namespace Gallerel.Agent.LogFileParser.Settings;

/// <summary>
/// Provides extension methods for managing and migrating application settings stored on disk.
/// </summary>
/// <remarks>The SettingsMigration class includes methods to migrate legacy protected settings to the current
/// schema and to handle decryption of settings encrypted with older mechanisms. These methods are intended to be used
/// during application startup or upgrade processes to ensure compatibility with the current settings format. After a
/// successful migration the legacy settings file is deleted.</remarks>
public static class SettingsMigration
{
    /// <summary>
    /// Migrates legacy protected settings to the latest schema and updates the specified application instance.
    /// </summary>
    /// <remarks>If a legacy settings file is present and the version is outdated, the method migrates the
    /// settings, saves them in the new format, and deletes the legacy file. If the legacy file is already
    /// migrated or not present, the method ensures the settings are up-to-date. This method is safe to call multiple
    /// times; repeated calls will not result in duplicate migration.</remarks>
    /// <param name="app">The WebApplication instance to be updated with the migrated settings.</param>
    /// <returns>A task that represents the asynchronous migration operation. The task completes when the settings have been
    /// migrated and applied to the application instance.</returns>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        // Get Settings Path
        string appSettingsPath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);
        string oldSettingsPath = Path.Combine(app.Environment.ContentRootPath, "Settings.json");

        // Load Settings 
        if (!File.Exists(appSettingsPath))
        {
            // A missing settings file stops startup. The migration never creates a default file.
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {appSettingsPath}");
        }

        var appSettingsJson = await File.ReadAllTextAsync(appSettingsPath);

        // A literal JSON "null" deserializes to null. That case is turned into an exception so
        // startup never continues without settings.
        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(appSettingsJson) ?? throw new ArgumentNullException(nameof(settingsRoot), $"Deserialization of settings file '{appSettingsPath}' returned null.");

        ChangeTheDiagnosticsFilePath(settingsRoot, app);

        // Migration of previous LegacySettings to settingsRoot 
        bool legacyMigrationSucceeded = false;
        // Only a file at version "2.0.0" can take part in the legacy migration. Any other version
        // is just saved and reloaded, which still persists the diagnostics path change made above.
        if (settingsRoot.Version != "2.0.0")
        {
            await SaveAndReloadAsync(settingsRoot, app);
            return;
        }

        if (!File.Exists(oldSettingsPath))
        {
            // No legacy settings file, only bump the version
            settingsRoot.Version = "2.0.1";
            await SaveAndReloadAsync(settingsRoot, app);
            return;
        }

        var settingsModelJson = await File.ReadAllTextAsync(oldSettingsPath);
        // The legacy file is only read once the current file is known to be "2.0.0", so an
        // unreadable legacy file cannot block startups at other versions.
        var oldSettingsModel = JsonSerializer.Deserialize<OldSettingsModelSchemaBeforeDevKit.SettingsModel14>(settingsModelJson) ?? throw new ArgumentNullException(nameof(oldSettingsModel), "Deserialization of old settings returned null.");

        // If the legacy file is not version "1.4", nothing is migrated and the version stays
        // "2.0.0". The legacy file is kept, and the same checks run again on the next startup.
        if (oldSettingsModel.Version == "1.4" && settingsRoot.Version == "2.0.0")
        {
            // Migrate old settings to new format
            settingsRoot.Settings.Monitoring.Applications = oldSettingsModel.Applications?.Select(a => new Application
            {
                ApplicationId = a.ApplicationId,
                Name = a.Name,
                Description = a.Description
            }).ToList() ?? [];

            // Every migrated entry gets a fresh ConfigurationId. The old model has none, so IDs
            // differ between two migrations of the same legacy file.
            settingsRoot.Settings.Monitoring.LogFileEvents = oldSettingsModel.LogFileEvents?.Select(lfe => new LogFileEvent
            {
                ConfigurationId = Guid.NewGuid(),
                ApplicationId = lfe.ApplicationId,
                Enabled = lfe.Enabled,
                Name = lfe.Name,
                Folder = lfe.Folder,
                WarningTimeSpan = lfe.WarningTimeSpan,
                ErrorTimeSpan = lfe.ErrorTimeSpan,
                Filter = lfe.Filter,
                Description = lfe.Description,
                ClearDateTime = lfe.ClearDateTime,
                IncludeFileByTime = lfe.IncludeFileByTime is not null ? (Models.Settings.LogFileParser.IncludeFileByTime)lfe.IncludeFileByTime.GetValueOrDefault() : null,
                IncludeFileTimeSpan = lfe.IncludeFileTimeSpan,
                IncludeChildFolder = lfe.IncludeChildFolder,
                ChildFolderRegexFilter = lfe.ChildFolderRegexFilter,
                StartMatch = ConvertRegexMatch(lfe.StartMatch),
                EndMatch = ConvertRegexMatch(lfe.EndMatch)
            }).ToList() ?? [];

            // A null legacy list becomes an empty list. This replaces any LogFiles already in the
            // current settings rather than merging with them.
            settingsRoot.Settings.Monitoring.LogFiles = oldSettingsModel.LogFiles?.Select(lf => new LogFile
            {
                ConfigurationId = Guid.NewGuid(),
                ApplicationId = lf.ApplicationId,
                Enabled = lf.Enabled,
                Name = lf.Name,
                Folder = lf.Folder,
                WarningTimeSpan = lf.WarningTimeSpan,
                ErrorTimeSpan = lf.ErrorTimeSpan,
                Filter = lf.Filter,
                Description = lf.Description,
                ClearDateTime = lf.ClearDateTime,
                IncludeFileByTime = lf.IncludeFileByTime is not null ? (Models.Settings.LogFileParser.IncludeFileByTime)lf.IncludeFileByTime.GetValueOrDefault() : null,
                IncludeFileTimeSpan = lf.IncludeFileTimeSpan,
                IncludeChildFolder = lf.IncludeChildFolder,
                ChildFolderRegexFilter = lf.ChildFolderRegexFilter,
                Match = ConvertRegexMatch(lf.Match),
                IsDateMatch = lf.IsDateMatch
            }).ToList() ?? [];

            // Moving to "2.0.1" closes the legacy branch, so later startups skip migration even if
            // the legacy file somehow remains.
            settingsRoot.Version = "2.0.1";
            legacyMigrationSucceeded = true;
        }

        // Saving comes before the delete. If the protected save throws, the legacy file survives
        // and the migration can be retried.
        await SaveAndReloadAsync(settingsRoot, app);

        // The flag limits deletion to a migration done in this run. A legacy file that was read
        // but not migrated stays on disk.
        if (legacyMigrationSucceeded && File.Exists(oldSettingsPath))
        {
            // Delete old settings file
            File.Delete(oldSettingsPath);
        }
    }

    /// <summary>
    /// Saves the updated settings schema and reloads the application's configuration to reflect the changes.
    /// </summary>
    /// <remarks>This method persists the provided settings object and ensures that any subsequent requests or
    /// operations use the updated configuration. If the application's configuration does not implement the standard
    /// reload interface, the changes will not be immediately visible to the application. This method is asynchronous
    /// and should be awaited to ensure that configuration is fully reloaded before proceeding.</remarks>
    /// <param name="settingsRoot">The settings object containing the updated configuration to be saved.</param>
    /// <param name="app">The application instance whose configuration should be reloaded after saving.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    static async Task SaveAndReloadAsync(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        logger.LogDebug("Saving updated settings file");

        // The save service is resolved from a created scope, so scoped dependencies can be used at
        // startup. They are disposed once the save completes.
        using (IServiceScope scope = app.Services.GetRequiredService<IServiceScopeFactory>().CreateScope())
        {
            ISaveProtectedSettingsService secureAppSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

            await secureAppSettingsService.SaveAsync(settingsRoot);
        }

        // Reload the configuration system so in-memory config reflects the saved schema migration changes
        // Do this here to ensure that IOptions<T> instances get updated values after the save operation
        if (app.Configuration is IConfigurationRoot configRoot)
        {
            logger.LogDebug("Reloading configuration to reflect updated settings file.");
            // Reload re-reads every provider, so IOptionsMonitor and IOptionsSnapshot values built
            // afterwards see the saved settings.
            configRoot.Reload();
        }
    }

    /// <summary>
    /// Converts an instance of <see cref="Settings.OldSettingsModelSchemaBeforeDevKit.RegexMatch"/>  to a new <see
    /// cref="Models.Settings.LogFileParser.RegexMatch"/> instance,  copying all relevant properties.
    /// </summary>
    /// <remarks>The method performs a one-to-one mapping of all properties from the old regex match instance
    /// to the new one. If the input is <see langword="null"/>, the method returns <see langword="null"/>.</remarks>
    /// <param name="oldMatch">The legacy <see cref="Settings.OldSettingsModelSchemaBeforeDevKit.RegexMatch"/> instance to convert.</param>
    /// <returns>A new <see cref="Models.Settings.LogFileParser.RegexMatch"/> instance with properties copied from the specified legacy instance.</returns>
    static RegexMatch? ConvertRegexMatch(Settings.OldSettingsModelSchemaBeforeDevKit.RegexMatch? oldMatch)
    {
        // A null legacy match stays null instead of becoming an empty match, so a missing
        // StartMatch, EndMatch or Match stays missing.
        if (oldMatch is null)
        {
            return null;
        }

        return new RegexMatch
        {
            LineContains = oldMatch.LineContains,
            MatchDate = oldMatch.MatchDate,
            MatchDateGroups = oldMatch.MatchDateGroups,
            MatchValue = oldMatch.MatchValue,
            MatchValueGroups = oldMatch.MatchValueGroups,
            ErrorIfOnLine = oldMatch.ErrorIfOnLine,
            DateTimeFormat = oldMatch.DateTimeFormat,
            UseAgentTimeZone = oldMatch.UseAgentTimeZone
        };
    }

    /// <summary>
    /// Updates the diagnostics log file path in the settings to point to the current content root's
    /// DiagnosticsFiles directory.
    /// </summary>
    /// <param name="settingsRoot">The settings object containing logging configuration.</param>
    /// <param name="app">The web application instance providing the content root path.</param>
    static void ChangeTheDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        // This runs on every startup, before any version check. First throws
        // InvalidOperationException if no Serilog sink is named "File", which stops the migration
        // before anything is saved.
        var fileWriteTo = settingsRoot.Serilog.LogLevel.WriteTo.First(t => t.Name == "File");
        // The backslash is part of the literal, not a platform separator, so the path is written
        // exactly as shown.
        fileWriteTo.Args["path"] = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles\\diagnostic.log.json");
    }

    /// <summary>
    /// Attempts to decrypt a Base64-encoded string that was encrypted using the Windows Data Protection API (DPAPI) with
    /// a hard-coded entropy value.
    /// </summary>
    /// <remarks>This method is intended for legacy data encrypted with a fixed entropy value. It does not
    /// support decryption of data encrypted for the machine scope (DataProtectionScope.LocalMachine) or with custom
    /// entropy values. The method returns null if decryption fails, such as when the input is not valid Base64 or was
    /// not encrypted with the expected parameters.</remarks>
    /// <param name="encryptedString">The Base64-encoded string containing the encrypted data to be decrypted. Must be encrypted using the current user
    /// scope and the specific entropy value used by DPAPI.</param>
    /// <returns>The decrypted string if decryption succeeds; otherwise, null.</returns>
    public static string? DecryptOldString(this string encryptedString)
    {
        try
        {
            // Thanks https://stackoverflow.com/questions/15051157/portable-way-to-store-dpapi-encrypted-data-between-windows-and-linux
            byte[] entropy = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];
            // Input that is not valid Base64 throws FormatException here. The catch below turns it
            // into a null result.
            byte[] dataToDecrypt = Convert.FromBase64String(encryptedString);

            // Decrypt with current user scope
            byte[] vals = ProtectedData.Unprotect(dataToDecrypt, entropy, DataProtectionScope.CurrentUser);

            // The decrypted bytes are read as UTF-8, so the data must have been UTF-8 text before
            // it was protected.
            string decrypted = System.Text.Encoding.UTF8.GetString(vals);
            return decrypted;
        }
        catch (Exception)
        {
        }

        // Every failure gives the same null result, so callers cannot tell bad Base64 from a wrong
        // user scope or wrong entropy.
        return null;
    }
}
