/*
 * Brings the agent's on-disk settings up to the current schema when the host starts. The settings
 * file is read once into a SettingsRoot. It then passes through fill-in steps, a one-time legacy
 * conversion and a chain of version-gated upgrades, each reporting whether it changed anything.
 * Those flags are OR'd so the file is saved and configuration reloaded at most once. The static
 * _lastSaveSucceeded carries the save outcome to the final step, which renames a consumed legacy
 * Settings.json only after a successful write. DecryptOldString is a separate helper that reads
 * values protected with Windows DPAPI.
 */
using System.Linq;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.MessageQueue.Settings.OldSettingsModelSchemaBeforeDevKit;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.MessageQueue;

/// <summary>
/// File contains logic to update older versions of the Settings 'Schema' into the current version.
/// If future schema changes are made, this file should be updated accordingly to handle migrations.
/// </summary>
public static class UpdateSettingsSchema
{
    /// <summary>
    /// Changed asks the caller to save. LegacyFileConsumed comes from the legacy converter and
    /// gates the later rename of Settings.json.
    /// </summary>
    private readonly record struct LegacyMigrationResult(bool Changed, bool LegacyFileConsumed)
    {
        /// <summary>
        /// Returned when the settings version is not one that accepts legacy migration, so nothing
        /// is saved on its account.
        /// </summary>
        public static LegacyMigrationResult NoChanges => new(false, false);
    }

    /// <summary>
    /// Length threshold used by LooksLikeProtectedValue: any value shorter than this is treated as
    /// plain text, whatever its characters.
    /// </summary>
    private const int MinimumProtectedValueLength = 100;

    /// <summary>
    /// Set by the most recent save: true when the settings file was written, false when denied.
    /// </summary>
    private static bool _lastSaveSucceeded;

    /// <summary>
    /// Decrypts an old encrypted string using Windows Data Protection API (current-user scope).
    /// On other platforms, values that look protected are treated as unsupported and yield null;
    /// any other value is returned as it is.
    /// </summary>
    /// <param name="encryptedString">Encrypted legacy value.</param>
    /// <returns>The decrypted value, the original value, or null when it cannot be decrypted.</returns>
    public static string? DecryptOldString(this string encryptedString)
    {
        // Null, empty or whitespace-only input is handed back unchanged without any decode
        // attempt.
        if (string.IsNullOrWhiteSpace(encryptedString))
        {
            return encryptedString;
        }

        try
        {
            // ProtectedData works only on Windows. Elsewhere a value that looks like a protected
            // blob yields null, and any other value passes through as plain text.
            if (!OperatingSystem.IsWindows())
            {
                return LooksLikeProtectedValue(encryptedString)
                    ? null
                    : encryptedString;
            }

            // Unprotect needs the same optional entropy that was used when the value was
            // protected, or it throws CryptographicException.
            var opt = System.Text.Encoding.UTF8.GetBytes("ENTROPY-PLACEHOLDER");
            // Input that is not valid base64 throws FormatException here, which is handled by the
            // general catch below.
            var encryptedBytes = Convert.FromBase64String(encryptedString);
            // CurrentUser scope decrypts only under the Windows account that protected the value.
            // Under any other account this throws CryptographicException.
            var decryptedBytes = System.Security.Cryptography.ProtectedData.Unprotect(encryptedBytes, opt, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            var result = System.Text.Encoding.UTF8.GetString(decryptedBytes);

            return result;
        }
        catch (System.Security.Cryptography.CryptographicException)
        {
            // A value that is valid base64 but cannot be decrypted is reported as null instead of
            // being passed on as ciphertext.
            return null;
        }
        catch (System.Exception)
        {
            // Any other failure, such as bad base64, falls back to the same heuristic. For
            // example, "abc" fails to decode, is under 100 characters, and so is returned as
            // "abc".
            return LooksLikeProtectedValue(encryptedString)
                ? null
                : encryptedString;
        }
    }

    /// <summary>
    /// Treats a value as protected only when it is at least 100 characters long and every character
    /// is in the base64 alphabet. A 120-character run of letters, digits, '+', '/' and '=' matches.
    /// A 120-character value containing a space or '-' does not, and neither does a 99-character
    /// base64 string.
    /// </summary>
    private static bool LooksLikeProtectedValue(string value)
    {
        if (value.Length < MinimumProtectedValueLength)
        {
            return false;
        }

        return value.All(character =>
            char.IsAsciiLetterOrDigit(character)
            || character is '+' or '/' or '=');
    }

    /// <summary>
    /// Main public entry point used by the host. Migrates old settings into the current schema version.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        // A static class cannot be a type argument, so the logger is created from the factory with
        // the class's Type as its category.
        var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(UpdateSettingsSchema));

        // GetAppSettings throws when the file is missing or deserializes to null, and that
        // exception leaves this method and stops the migration.
        var (_filePath, json, settingsRoot) = await GetAppSettings(app);

        // Ensure diagnostics file path is always set for existing v5 settings files (e.g. when updating service from v5 to v6 without running Installer.exe for update)
        var updatedSettings = EnsureDiagnosticsFilePath(settingsRoot, app);

        // The legacy step runs before the chain because it may set Version to "4.0.1". Each
        // UpdateFrom step matches one exact version and sets the next, so one run walks as far as
        // possible. For example, "4.0.2" skips 401To402, then goes to 4.0.3, 4.1.0, 4.1.1 and
        // finally 9.0.0. Reordering the calls would stop the walk partway.
        var migrationResult = await MigrateFromLegacyAsync(app, _filePath, json, settingsRoot, logger);
        // The non-short-circuit |= makes every later step run even after an earlier one has
        // already reported a change.
        updatedSettings |= migrationResult.Changed;

        // Runs on every startup whatever the version. Its true/false result only decides whether a
        // save is needed.
        updatedSettings |= settingsRoot.EnsureDeliveryCounts();

        // 4.0.1 Migration.
        updatedSettings |= UpdateFrom401To402(settingsRoot, logger);

        // 4.0.2 Migration.
        updatedSettings |= UpdateFrom402To403(settingsRoot, logger);

        // 4.0.3 Migration.
        updatedSettings |= UpdateFrom403To410(settingsRoot, logger);

        // 4.1.0 Migration.
        updatedSettings |= UpdateFrom410To411(settingsRoot, logger);

        // 4.1.1 Migration.
        updatedSettings |= UpdateFrom411To900(settingsRoot);

        // All changes are written in a single save, and nothing is written when no step reported a
        // change.
        if (updatedSettings)
        {
            // Sets _lastSaveSucceeded, which the rename check just below reads.
            await SaveAndReloadAsync(settingsRoot, app);
        }

        // Mark the consumed legacy Settings.json as migrated by renaming it to a backup file.
        if (migrationResult.LegacyFileConsumed && _lastSaveSucceeded)
        {
            // LegacyFileConsumed is only true together with Changed, so a save has always been
            // attempted in this run before this point is reached.
            var legacyFilePath = Path.Combine(app.Environment.ContentRootPath, "Settings.json");
            if (File.Exists(legacyFilePath))
            {
                // The third argument overwrites any existing .backup file. Once renamed, the
                // File.Exists check in MigrateFromLegacyAsync no longer finds the legacy file.
                File.Move(legacyFilePath, legacyFilePath + ".backup", true);
            }
        }
    }

    /// <summary>
    /// Only UnauthorizedAccessException is caught. Any other save failure propagates to the caller.
    /// On a denied write the method returns before reloading, so configuration keeps the old file
    /// contents while settingsRoot keeps the in-memory changes.
    /// </summary>
    private static async Task SaveAndReloadAsync(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        logger.LogDebug("Saving updated settings file");

        // The save service is resolved from a scope created here and disposed right after the
        // save, not from the root provider.
        var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();
        using (var scope = scopeFactory.CreateScope())
        {
            var saveService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            try
            {
                await saveService.SaveAsync(settingsRoot);
                _lastSaveSucceeded = true;
            }
            catch (UnauthorizedAccessException ex)
            {
                _lastSaveSucceeded = false;
                logger.LogWarning(ex, "Could not persist updated settings: access to the settings file was denied. The agent will continue with in-memory settings.");
                return;
            }
        }

        // WebApplication.Configuration is a ConfigurationManager, which implements
        // IConfigurationRoot. Reload makes its providers re-read the file that was just saved.
        if (app.Configuration is IConfigurationRoot configRoot)
        {
            logger.LogDebug("Reloading configuration to reflect updated settings file.");

            configRoot.Reload();
        }
    }

    /// <summary>
    /// Returns the raw JSON alongside the parsed object because the legacy converter also works on
    /// it as a JObject.
    /// </summary>
    private static async Task<(string filePath, string json, SettingsRoot settingsRoot)> GetAppSettings(WebApplication app)
    {
        var filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {filePath}");
        }

        var json = await File.ReadAllTextAsync(filePath);

        var settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(json);

        // A file whose whole content is the JSON literal null deserializes to null and is rejected
        // here.
        if (settingsRoot == null)
            throw new InvalidOperationException($"Deserialization of settings file '{filePath}' returned null.");

        return (filePath, json, settingsRoot);
    }

    /// <summary>
    /// Does nothing unless the version is in AcceptedMigrationVersions. Without a legacy
    /// Settings.json, it sets Version to "4.0.1" so the upgrade chain starts there. With one, it
    /// hands the legacy model, the current settings and a JObject of the current JSON to
    /// ConvertToNewSchema.
    /// </summary>
    private static async Task<LegacyMigrationResult> MigrateFromLegacyAsync(WebApplication app, string _filePath, string json, SettingsRoot settingsRoot, ILogger logger)
    {
        if (!SettingsSchemaConversionVersions.AcceptedMigrationVersions.Contains(settingsRoot.Version))
        {
            return LegacyMigrationResult.NoChanges;
        }

        var settingsFilePath = Path.Combine(app.Environment.ContentRootPath, "Settings.json");

        // Check for Old Settings.json file in root directory. If it exists, assume this is old v4.0.1 settings and upgrade to use a nested settings-file.
        if (!File.Exists(settingsFilePath))
        {
            // No Settings.json file found... Make sure version number increase of Settings.json file.
            settingsRoot.Version = "4.0.1";

            // Changed is true so the version bump is saved, while false for the second flag means
            // no legacy file will be renamed.
            return new LegacyMigrationResult(true, false);
        }

        // Old settings file exists → perform old model migration flow (one-time)
        var legacyJson = await File.ReadAllTextAsync(settingsFilePath);
        // A legacy file containing only the JSON literal null ends the migration with an
        // exception.
        var thirtyOneSchemaVersion = System.Text.Json.JsonSerializer.Deserialize<SettingsModelVersion31>(legacyJson)
            ?? throw new InvalidCastException("Deserialization of old settings returned null.");

        // Parses the current settings file, not the legacy one, with Newtonsoft.
        var rootNode = Newtonsoft.Json.Linq.JObject.Parse(json);

        var migrated = thirtyOneSchemaVersion.ConvertToNewSchema(settingsRoot, rootNode, logger);

        if (migrated)
        {
            logger.LogInformation("Settings schema migration to version {Version} completed.", "4.0.1");
        }
        else
        {
            logger.LogInformation("No settings schema migration was needed.");
        }

        // Changed is true even when the converter reports no migration, so a save always follows
        // this branch. Only a true converter result allows the rename.
        return new LegacyMigrationResult(true, migrated);
    }

    /// <summary>
    /// Every UpdateFrom step follows one pattern: leave any other version alone and return false,
    /// otherwise adjust settings, set the next version and return true.
    /// </summary>
    private static bool UpdateFrom401To402(SettingsRoot settingsRoot, ILogger logger)
    {
        if (settingsRoot.Version != "4.0.1")
            return false;

        // Assigned explicitly so the saved file contains the property.
        settingsRoot.UseLazyLoading = false;
        settingsRoot.Version = "4.0.2";

        logger.LogInformation("{Version} Settings updated: 'UseLazyLoading' added with default value 'false'.", "4.0.2");

        return true;
    }

    private static bool UpdateFrom402To403(SettingsRoot settingsRoot, ILogger logger)
    {
        if (settingsRoot.Version != "4.0.2")
            return false;

        settingsRoot.SeedAnypointMqSpecificQueueTimeSpansFromBroker();
        settingsRoot.Version = "4.0.3";

        logger.LogInformation("{Version} Settings updated: AnypointMQ specific-queue Warning/Error TimeSpans seeded from broker defaults where unset.", "4.0.3");

        return true;
    }

    private static bool UpdateFrom403To410(SettingsRoot settingsRoot, ILogger logger)
    {
        if (settingsRoot.Version != "4.0.3")
            return false;

        // Ensure Msmqs is never null on disk.
        var monitoring = settingsRoot.Settings.Monitoring;
        // A null list is replaced by an empty one so the serializer writes an empty list rather
        // than null. An existing list is kept as it is.
        monitoring.Msmqs ??= [];

        settingsRoot.Version = "4.1.0";

        logger.LogInformation("{Version} Settings updated: ensured 'Msmqs' list is persisted to disk.", "4.1.0");

        return true;
    }

    private static bool UpdateFrom410To411(SettingsRoot settingsRoot, ILogger logger)
    {
        if (settingsRoot.Version != "4.1.0")
            return false;

        // Only the version changes here, and returning true still forces the save.
        settingsRoot.Version = "4.1.1";

        logger.LogInformation("{Version} Settings updated: persisted 'AutoForwardLevel' (default 'Warning') for Service Bus thresholds.", "4.1.1");

        return true;
    }

    private static bool UpdateFrom411To900(SettingsRoot settingsRoot)
    {
        if (settingsRoot.Version != "4.1.1")
            return false;

        // 9.0.0 is the last version in the chain. A file already at 9.0.0 makes every step return
        // false.
        settingsRoot.Version = "9.0.0";

        return true;
    }

    /// <summary>
    /// Checks if the diagnostics file path tracking in settings is old (not updated to the current logic), and if so, recreates it on demand.
    /// </summary>
    public static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        // Resolved before the try so the catch below can log with it.
        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        // Any exception is logged and reported as no change, so the remaining migration steps
        // still run.
        try
        {
            var updatedSettings = false;

            // The path every File sink is made to point at, for example
            // ContentRoot\DiagnosticsFiles\diagnostic.log.json.
            var diagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

            // The null checks run from the outside in, so each later step can dereference the
            // level it relies on.
            if (settingsRoot.Serilog == null)
            {
                settingsRoot.Serilog = new SerilogSettingsModel();
                updatedSettings = true;

                logger.LogDebug("Serilog settings were null, initializing new SerilogSettingsModel.");
            }

            if (settingsRoot.Serilog.LogLevel == null)
            {
                settingsRoot.Serilog.LogLevel = new Gallerel.Libraries.Agent.Settings.LogLevel();
                updatedSettings = true;

                logger.LogDebug("Serilog LogLevel settings were null, initializing new LogLevel.");
            }

            if (settingsRoot.Serilog.LogLevel.MinimumLevel == null)
            {
                // The default is "Error", with the same level under the "Gallerel" override key.
                settingsRoot.Serilog.LogLevel.MinimumLevel = new Gallerel.Libraries.Agent.Settings.MinimumLevel
                {
                    Default = "Error",
                    Override = new Dictionary<string, string>
                    {
                        { "Gallerel", "Error" }
                    }
                };

                updatedSettings = true;

                logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
            }

            if (settingsRoot.Serilog.LogLevel.Enrich == null)
            {
                settingsRoot.Serilog.LogLevel.Enrich = ["FromLogContext", "WithThreadId"];
                updatedSettings = true;

                logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
            }

            // A null WriteTo list yields null here. The sink name must equal "File" exactly, case
            // included.
            var writeToFile = settingsRoot.Serilog.LogLevel.WriteTo?.FirstOrDefault(wt => wt.Name == "File");

            // With no File sink, no Args or no "path" key, the whole WriteTo list is replaced by
            // the default File and Console sinks, so any other configured sinks are dropped.
            if (writeToFile == null || writeToFile.Args == null || !writeToFile.Args.TryGetValue("path", out var diagnosticsFilePathInSettings))
            {
                settingsRoot.Serilog.LogLevel.WriteTo =
                [
                    new WriteTo
                    {
                        Name = "File",
                        Args = new Dictionary<string, string>
                        {
                            { "fileSizeLimitBytes", "52428800" },
                            { "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
                            { "path", diagnosticsFilePath },
                            { "retainedFileCountLimit", "5" },
                            { "rollOnFileSizeLimit", "True" }
                        }
                    },
                    new WriteTo
                    {
                        Name = "Console",
                        Args = new Dictionary<string, string>
                        {
                            { "outputTemplate", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" },
                            { "theme", "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console" }
                        }
                    }
                ];

                // Points at the new File sink so the path check below works on the rebuilt list.
                // There it matches already and causes no second change.
                writeToFile = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");
                updatedSettings = true;

                logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
            }

            diagnosticsFilePathInSettings = writeToFile.Args["path"]; // Verify that the current diagnostics file path in settings matches the expected path pattern; if it doesn't (e.g. from an older Agent version), migrate it to the correct path.

            // The comparison ignores case, so a stored path that differs only in letter case is
            // left as it is.
            if (!string.Equals(diagnosticsFilePathInSettings, diagnosticsFilePath, StringComparison.OrdinalIgnoreCase))
            {
                writeToFile.Args["path"] = diagnosticsFilePath;
                updatedSettings = true;

                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", diagnosticsFilePathInSettings, diagnosticsFilePath);
            }

            // True when any default was filled in or the path was rewritten.
            return updatedSettings;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to update diagnostics file path. Migration will continue.");

            return false;
        }
    }
}
