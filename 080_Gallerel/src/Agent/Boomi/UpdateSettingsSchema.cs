/*
 * Brings the settings file under the content root up to the newest schema when the application
 * starts. The file is deserialized into a SettingsRoot, and three steps then run in order: repair
 * the Serilog File sink path, migrate a legacy Settings.json when the root is at 1.0.0, and move
 * 1.0.1 to 9.0.0. If any step changed something, the root is saved once through the protected
 * settings service and configuration is reloaded. Only after that is a consumed legacy file
 * deleted.
 */
using System.Text.Json;
using Gallerel.Agent.Boomi.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Boomi;

/// <summary>
/// Provides methods for updating the settings schema to the latest version.
/// </summary>
public static class UpdateSettingsSchema
{
    private const string LegacySettingsFileName = "Settings.json";
    private const string LegacyDevelopmentSettingsFileName = "Settings.Development.json";
    private const string LegacyVersion = "1.1";
    private const string SchemaVersion100 = "1.0.0";
    private const string SchemaVersion101 = "1.0.1";
    /// <summary>
    /// HighestVersion returns this value, and the last migration step moves a file to it.
    /// </summary>
    private const string SettingsEncryptionVersion = "9.0.0";

    /// <summary>
    /// Gets the highest settings schema version supported.
    /// </summary>
    public static string HighestVersion => SettingsEncryptionVersion;

    /// <summary>
    /// Updates settings.json to the latest schema version.
    /// Migrates legacy 1.1 settings from Settings.json through schema 1.0.0 and 1.0.1 to 9.0.0.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        var filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);

        // A missing file stops startup with an exception before anything is written.
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {filePath}");
        }

        var json = await File.ReadAllTextAsync(filePath);
        // A document that deserializes to null, such as the JSON literal null, throws here, and
        // nothing is saved.
        SettingsRoot settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json)
            ?? throw new ArgumentNullException(nameof(settingsRoot), "Deserialization of settings file '" + filePath + "' returned null.");

        // This step is not tied to any version, so it runs on every start, even when the schema is
        // already current.
        var updated = EnsureDiagnosticsFilePath(settingsRoot, app);

        var legacyMigration = await MigrateFromLegacyAsync(app, settingsRoot);
        updated |= legacyMigration.Changed;

        // Must run after the legacy step. Example: a root at 1.0.0 with no legacy file becomes
        // 1.0.1 in the legacy step and 9.0.0 here, and both changes go out in a single save.
        updated |= UpdateFrom101To900(settingsRoot);

        // When no step reports a change, the file is neither rewritten nor reloaded.
        if (updated)
        {
            await SaveAndReloadAsync(settingsRoot, app);
        }

        // Deletion comes after the save. If saving throws, this line is never reached, so the
        // legacy file stays and the file on disk is still at 1.0.0, which lets the next start
        // retry the migration.
        if (legacyMigration.LegacyFileConsumed && legacyMigration.ConsumedPath is not null && File.Exists(legacyMigration.ConsumedPath))
        {
            File.Delete(legacyMigration.ConsumedPath);
        }
    }

    private static async Task<LegacyMigrationResult> MigrateFromLegacyAsync(
        WebApplication app,
        SettingsRoot settingsRoot)
    {
        // Any version other than 1.0.0, including 1.0.1, 9.0.0 or an unknown value, skips the
        // legacy step.
        if (settingsRoot.Version != SchemaVersion100)
        {
            return LegacyMigrationResult.NoChanges;
        }

        var primaryLegacyPath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);
        var developmentLegacyPath = Path.Combine(app.Environment.ContentRootPath, LegacyDevelopmentSettingsFileName);
        string? oldSettingsFilePath = null;

        // Settings.json takes priority over Settings.Development.json. Only one of them is read,
        // and if both exist the development file is left on disk.
        if (File.Exists(primaryLegacyPath))
        {
            oldSettingsFilePath = primaryLegacyPath;
        }
        else if (File.Exists(developmentLegacyPath))
        {
            oldSettingsFilePath = developmentLegacyPath;
        }

        if (oldSettingsFilePath is null)
        {
            // With no legacy file there is nothing to copy, but the version still advances and
            // Changed is true, so the result gets saved.
            settingsRoot.Version = SchemaVersion101;
            return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: false, ConsumedPath: null);
        }

        var oldJson = await File.ReadAllTextAsync(oldSettingsFilePath);
        SettingsModelVersion11 oldSettingsModel = JsonSerializer.Deserialize<SettingsModelVersion11>(oldJson)
            ?? throw new ArgumentNullException(nameof(oldSettingsModel), "Deserialization of old settings returned null.");

        var isLegacyVersion = oldSettingsModel.Version == LegacyVersion;

        // The root is known to be 1.0.0 here, so whether conversion happens depends only on the
        // old file's version.
        oldSettingsModel.ConvertToNewSchema(settingsRoot);

        // If the old file has another version, conversion copies nothing and the file is kept and
        // not deleted; the version still advances so this branch is not retried on every start.
        var consumedLegacy = isLegacyVersion && settingsRoot.Version == SchemaVersion101;
        settingsRoot.Version = SchemaVersion101;

        return new LegacyMigrationResult(
            Changed: true,
            LegacyFileConsumed: consumedLegacy,
            ConsumedPath: consumedLegacy ? oldSettingsFilePath : null);
    }

    private static bool UpdateFrom101To900(SettingsRoot settingsRoot)
    {
        if (settingsRoot.Version != SchemaVersion101)
        {
            return false;
        }

        // Only a root at 1.0.1 moves up. Every other version is left alone and reports no change.
        settingsRoot.Version = SettingsEncryptionVersion;
        return true;
    }

    private static async Task SaveAndReloadAsync(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        logger.LogDebug("Saving updated settings file");

        var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();
        // The save service is resolved from a new scope, which is disposed right after the save so
        // that any scoped dependencies it holds are released.
        using (var scope = scopeFactory.CreateScope())
        {
            var saveProtectedSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            await saveProtectedSettingsService.SaveAsync(settingsRoot);
        }

        // Reload makes the configuration providers read the written file again, so values read
        // later match it. If Configuration is not an IConfigurationRoot, the save still stands but
        // no reload happens.
        if (app.Configuration is IConfigurationRoot configurationRoot)
        {
            logger.LogDebug("Reloading configuration to reflect updated settings file.");
            configurationRoot.Reload();
        }
    }

    /// <summary>
    /// Creates each missing Serilog level from the outside in, then makes sure the File sink path
    /// is correct. Any exception is logged and the method returns false; changes made before the
    /// exception stay on settingsRoot and are saved if another step reports a change.
    /// </summary>
    private static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        try
        {
            var settingsUpdated = false;
            var diagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

            // Ensure Serilog section exists in settings
            if (settingsRoot.Serilog == null)
            {
                settingsRoot.Serilog = new Libraries.Agent.Settings.SerilogSettingsModel();
                settingsUpdated = true;
                logger.LogDebug("Serilog settings were null, initializing new SerilogSettingsModel.");
            }

            // Ensure LogLevel section exists
            if (settingsRoot.Serilog.LogLevel == null)
            {
                settingsRoot.Serilog.LogLevel = new Libraries.Agent.Settings.LogLevel();
                settingsUpdated = true;
                logger.LogDebug("Serilog LogLevel settings were null, initializing new LogLevel.");
            }

            // Ensure MinimumLevel exists
            if (settingsRoot.Serilog.LogLevel.MinimumLevel == null)
            {
                settingsRoot.Serilog.LogLevel.MinimumLevel = new Libraries.Agent.Settings.MinimumLevel
                {
                    Default = "Error",
                    Override = new Dictionary<string, string>
                    {
                        { "Gallerel", "Error" }
                    }
                };
                settingsUpdated = true;
                logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
            }

            // Ensure Enrich list exists
            if (settingsRoot.Serilog.LogLevel.Enrich == null)
            {
                settingsRoot.Serilog.LogLevel.Enrich = new List<string> { "FromLogContext", "WithThreadId" };
                settingsUpdated = true;
                logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
            }

            // Find the File sink in WriteTo array
            var fileSink = settingsRoot.Serilog.LogLevel.WriteTo?.FirstOrDefault(wt => wt.Name == "File");

            // If File sink doesn't exist, create it
            if (fileSink == null || fileSink.Args == null || !fileSink.Args.TryGetValue("path", out var _))
            {
                // File sink doesn't exist or missing path argument - add it
                settingsRoot.Serilog.LogLevel.WriteTo =
                [
                    new Libraries.Agent.Settings.WriteTo
                    {
                        // The assignment replaces the entire WriteTo list, so any sinks it held
                        // before, such as a File sink without a path, are dropped in favour of
                        // exactly these two.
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
                    new Libraries.Agent.Settings.WriteTo
                    {
                        Name = "Console",
                        Args = new Dictionary<string, string>
                        {
                            { "outputTemplate", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" },
                            { "theme", "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console" }
                        }
                    }
                ];
                // Looks the File sink up again so the path check below works on the new object.
                // Its path already matches, so that check makes no further change.
                fileSink = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");
                settingsUpdated = true;
                logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
            }

            // Get current path from File sink (we know it exists and is not null from checks above)
            var currentPath = fileSink.Args!["path"];

            // Check if path needs updating
            if (!string.Equals(currentPath, diagnosticsFilePath, StringComparison.OrdinalIgnoreCase))
            {
                // The comparison above ignores letter case, so a path that differs only in case is
                // left as it is and does not by itself cause a save.
                fileSink.Args["path"] = diagnosticsFilePath;
                settingsUpdated = true;
                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", currentPath, diagnosticsFilePath);
            }

            return settingsUpdated;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to update diagnostics file path. Migration will continue.");
            return false;
        }
    }

    /// <summary>
    /// ConsumedPath is set only when LegacyFileConsumed is true; the caller deletes that path after
    /// saving.
    /// </summary>
    private readonly record struct LegacyMigrationResult(bool Changed, bool LegacyFileConsumed, string? ConsumedPath)
    {
        public static LegacyMigrationResult NoChanges => new(false, false, null);
    }
}
