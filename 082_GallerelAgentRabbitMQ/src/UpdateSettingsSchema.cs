/*
 * Runs startup migrations of the agent settings file before the app uses it.
 * UpdateToSettingsSchemaVersionAsync loads the file into a SettingsRoot and fills in default
 * Serilog settings. It then migrates broker settings from a legacy Settings.json when both
 * versions line up, and bumps the version from 2.0.1 to 9.0.0. Every step mutates the same
 * SettingsRoot in memory, and the file is written once, through the protected settings service,
 * only if some step reported a change. DecryptOldString unprotects legacy DPAPI values for the
 * schema conversion extension.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

using Gallerel.Agent.RabbitMQ.Settings;
using Gallerel.Agent.RabbitMQ.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.RabbitMQ;

public static class UpdateSettingsSchema
{
    // Version constants for settings file migration
    private const string OLD_VERSION = "1.7";
    /// <summary>
    /// NEW_VERSION is the current-file version that makes the legacy migration eligible;
    /// FINAL_VERSION is what the migration or the already-upgraded shortcut sets, and
    /// UpdateFrom201To900 only acts on that value.
    /// </summary>
    private const string NEW_VERSION = "2.0.0";
    public const string FINAL_VERSION = "2.0.1";
    /// <summary>
    /// Last version in the automatic chain; UpdateFrom201To900 moves FINAL_VERSION to this value.
    /// </summary>
    public const string SettingsEncryptionVersion = "9.0.0";
    /// <summary>
    /// Minimum length at which LooksLikeProtectedValue treats a Base64-looking string as a
    /// protected blob rather than plain text.
    /// </summary>
    private const int MinimumProtectedValueLength = 100;

    /// <summary>
    /// Gets the highest version that includes all automatic migrations (highest is the last version that should be migrated from).
    /// Automatic migrations are ones that are automatically upgraded by the service from UpdateSettingsSchema class.
    /// Versions later require manual changes by the user, and the handling of anything after this version is in another method/codepath.
    /// Everything that is done automatically is between version 1.0.0 and this value (inclusive).
    /// </summary>
    public static string HighestVersion => SettingsEncryptionVersion;

    /// <summary>
    /// Needs a built app, because it resolves the logger, the scope factory and the configuration
    /// from app.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        // Load settingsRoot to be able to make migrations
        var settingsFilePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);
        // Throws when the file can't be read or deserializes to null, which stops startup before
        // any migration runs.
        SettingsRoot settingsRoot = await GetSettingsRootFromFileAsync(settingsFilePath);

        // Later steps dereference Settings with the null-forgiving operator, so it must exist
        // before they run.
        settingsRoot.Settings ??= new AgentSettingsModel();

        // Runs first and seeds the changed flag; it swallows its own errors and then reports no
        // change.
        var updated = EnsureDiagnosticsFilePath(settingsRoot, app);

        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        var legacy = await MigrateFromLegacyAsync(app, settingsRoot, logger);
        // The changed flags are ORed, so a change from any step triggers the single write below.
        updated |= legacy.Changed;

        // Must run after MigrateFromLegacyAsync, which can set FINAL_VERSION, so that a 2.0.0 file
        // reaches 9.0.0 in one startup. Example: Version 2.0.0 with no Settings.json becomes 2.0.1
        // there, then 9.0.0 here.
        updated |= UpdateFrom201To900(settingsRoot);

        // Save settingsRoot after migrations are done in memory.
        if (updated)
        {
            // Throws on failure, which also skips renaming the legacy file, so a later start can
            // retry the migration.
            await WriteSettingsFile(app, settingsRoot, "Settings file updated successfully.", "Failed to update settings file.");
        }

        // Only consume the legacy file when we actually migrated from it.
        if (legacy.LegacyFileConsumed)
        {
            // The legacy file is renamed rather than deleted, and overwrite replaces any backup
            // left by an earlier run.
            var oldSettingsPath = Path.Combine(app.Environment.ContentRootPath, "Settings.json");
            if (File.Exists(oldSettingsPath))
                File.Move(oldSettingsPath, oldSettingsPath + ".backup", overwrite: true);
        }
    }

    // 1.7 -> 2.0.1 is version mismatch and will not be upgraded. The user will have to do manual changes to the agent.settings.json file.        

    private readonly record struct LegacyMigrationResult(bool Changed, bool LegacyFileConsumed)
    {
        /// <summary>
        /// Result for every skip path: nothing changed and the legacy file stays in place.
        /// </summary>
        public static LegacyMigrationResult NoChanges => new(false, false);
    }

    /// <summary>
    /// Returns whether the settings changed and whether Settings.json was consumed; a failed
    /// conversion is rethrown instead.
    /// </summary>
    private static async Task<LegacyMigrationResult> MigrateFromLegacyAsync(WebApplication app, SettingsRoot settingsRoot, ILogger? logger = null)
    {
        var oldSettingsPath = Path.Combine(app.Environment.ContentRootPath, "Settings.json");

        // Handle the "already upgraded" case BEFORE the file-existence check:
        // if the legacy file is gone and settings are at NEW_VERSION, there is nothing
        // left to migrate. Bump to FINAL_VERSION; UpdateFrom201To900 then bumps it
        // up to SettingsEncryptionVersion.
        if (!File.Exists(oldSettingsPath) && settingsRoot.Version == NEW_VERSION)
        {
            // Reported as a change so that this version bump is saved even though no legacy file
            // exists.
            settingsRoot.Version = FINAL_VERSION;
            return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: false);
        }

        // Yields found false when the file is missing, unreadable or not valid JSON for the legacy
        // model.
        var (oldSettings, found) = await GetOldSettingsModel(oldSettingsPath, settingsRoot);
        // Migration needs the legacy file at exactly 1.7 and the current file at exactly 2.0.0.
        // For example, legacy 1.7 with a current version of 9.0.0 is skipped.
        if (!found || !EnsureVersionsMatch(settingsRoot, oldSettings.Version))
        {
            return LegacyMigrationResult.NoChanges;
        }
        else
        {
            try
            {
                Console.WriteLine("Information: Version match confirmed. Starting migration of 1.7 settings.json from appsettings 2.0.0 to 2.0.1");
                // Rewrites Monitoring.Brokers and sets Version to FINAL_VERSION through
                // ConvertToNewSchema.
                MigrateFromLegacySettings(settingsRoot, oldSettings, logger); // Did the migration work and reached this point (no exception)?
                Console.WriteLine("Information: Migration completed successfully. New version: " + settingsRoot.Version);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"Error: Migration failed during MigrateFromLegacySettings - {ex}");
                // Rethrown so that startup halts; nothing has been written to disk at this point.
                throw;
            }

            return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: true);
        }
    }

    /// <summary>
    /// Returns true only when Version is exactly 2.0.1; any other value, including 9.0.0, is left
    /// as it is.
    /// </summary>
    private static bool UpdateFrom201To900(SettingsRoot settingsRoot)
    {
        // Migration path from 2.0.1 to SettingsEncryptionVersion. No other schema changes.
        // This is a simple version bump when migration to encrypted settings is performed.
        if (settingsRoot.Version != FINAL_VERSION)
        {
            return false;
        }

        settingsRoot.Version = SettingsEncryptionVersion;
        return true;
    }

    /// <summary>
    /// Fills in missing Serilog settings and pins the File sink path to
    /// DiagnosticsFiles/diagnostic.log.json under the content root. Returns whether anything
    /// changed.
    /// </summary>
    private static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        try
        {
            var updated = false;

            // Absolute path built from the current content root, so after the install directory
            // moves, the stored path no longer matches and is rewritten.
            var diagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

            if (settingsRoot.Serilog == null)
            {
                settingsRoot.Serilog = new SerilogSettingsModel();
                updated = true;
                logger.LogDebug("Serilog settings were null, initializing new SerilogSettingsModel.");
            }
            if (settingsRoot.Serilog.LogLevel == null)
            {
                settingsRoot.Serilog.LogLevel = new Libraries.Agent.Settings.LogLevel();
                updated = true;
                logger.LogDebug("Serilog LogLevel settings were null, initializing new LogLevel.");
            }
            // Default level is Error, with the "Gallerel" override also at Error.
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
                updated = true;
                logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
            }
            if (settingsRoot.Serilog.LogLevel.Enrich == null)
            {
                // Applied only when Enrich is null; an existing list, even an empty one, is kept.
                settingsRoot.Serilog.LogLevel.Enrich = new List<string>
                {
                    "FromLogContext",
                    "WithThreadId",
                };
                updated = true;
                logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
            }
            // Replaces the whole WriteTo list, dropping any existing sinks, when the list is null,
            // has no File sink, or that sink has no args or no path key.
            if (settingsRoot.Serilog.LogLevel.WriteTo == null || settingsRoot.Serilog.LogLevel.WriteTo.FirstOrDefault(wt => wt.Name == "File") is not WriteTo writeTo || writeTo.Args == null || !writeTo.Args.TryGetValue("path", out var diagnosticsFilePathInSettings))
            {
                settingsRoot.Serilog.LogLevel.WriteTo =
                [
                    new WriteTo
                    {
                        // 52428800 is 50 × 1024 × 1024, so the file rolls at 50 MiB and five
                        // retained files are kept.
                        Name = "File",
                        Args = new Dictionary<string, string>
                        {
                            { "fileSizeLimitBytes", "52428800" },
                            { "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
                            { "path", diagnosticsFilePath },
                            { "retainedFileCountLimit", "5" },
                            { "rollOnFileSizeLimit", "True" },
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
                // Reassigned to the new File sink so that the path check below works on the
                // rebuilt list.
                writeTo = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");
                updated = true;
                logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
            }
            // Read again here because the out variable is unassigned when the rebuild branch ran.
            diagnosticsFilePathInSettings = writeTo.Args["path"];
            // Compared case-insensitively, so a path that differs only in letter case is not
            // rewritten.
            if (!string.Equals(diagnosticsFilePathInSettings, diagnosticsFilePath, StringComparison.OrdinalIgnoreCase))
            {
                writeTo.Args["path"] = diagnosticsFilePath;
                updated = true;
                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", diagnosticsFilePathInSettings, diagnosticsFilePath);
            }

            return updated;
        }
        catch (Exception ex)
        {
            // Logged and reported as no change so that the other migrations still run; any partial
            // edits stay in memory and are saved only if another step reports a change.
            logger.LogError(ex, "Failed to update diagnostics file path. Migration will continue.");
            return false;
        }
    }

    /// <summary>
    /// Turns any read failure into a false flag with empty content and logs the exception to
    /// stderr.
    /// </summary>
    private static async Task<(bool Success, string Content)> TryReadFileAsync(string filePath)
    {
        try
        {
            var content = await File.ReadAllTextAsync(filePath);
            return (true, content);
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"Error: Failed to read file: {filePath}. Exception: {ex}");
            return (false, string.Empty);
        }
    }

    private static SettingsRoot? GetSettingsRootFromJson(string json)
    {
        try
        {
            // Uses default serializer options, unlike GetTypedOldSettingsModel, so property name
            // matching is case-sensitive; a JSON literal null yields null.
            return JsonSerializer.Deserialize<SettingsRoot>(json);
        }
        catch (JsonException ex)
        {
            Console.Error.WriteLine($"Error: JSON deserialization failed for SettingsRoot. Exception: {ex}");
            return null;
        }
    }

    /// <summary>
    /// Returns true only for an exact, case-sensitive match; a null or empty settings version
    /// returns false. Callers pass NEW_VERSION.
    /// </summary>
    private static bool IsOldVersion(string settingsRootVersion, string oldVersion)
    {
        if (string.IsNullOrEmpty(settingsRootVersion))
            return false;

        return string.Equals(settingsRootVersion, oldVersion, StringComparison.Ordinal);
    }

    private static SettingsModelVersion17? GetTypedOldSettingsModel(string oldJson)
    {
        try
        {
            // Uses the shared settings serializer options; a JSON literal null also yields null
            // here.
            return JsonSerializer.Deserialize<SettingsModelVersion17>(oldJson, SettingsJsonSerializerOptions.JsonSerializerOptions);
        }
        catch (JsonException)
        {
            // Caller will decide how to proceed. No logging here as caller may have context to log better.
            return null;
        }
    }

    /// <summary>
    /// Returns the parsed legacy model with found true, or null with found false when the file is
    /// missing, unreadable or can't be parsed.
    /// </summary>
    private static async Task<(SettingsModelVersion17? oldSettings, bool found)> GetOldSettingsModel(string oldSettingsPath, SettingsRoot settingsRoot)
    {
        // If the old settings file doesn't exist, return not found
        if (IsOldSettingsFileMissing(settingsRoot, oldSettingsPath))
        {
            return (null, false);
        }

        var (readOk, oldJson) = await TryReadFileAsync(oldSettingsPath);
        if (!readOk)
        {
            Console.Error.WriteLine("Error: Failed to read old settings file from: " + oldSettingsPath);
            return (null, false);
        }

        var oldSettings = GetTypedOldSettingsModel(oldJson);
        if (oldSettings is null)
        {
            Console.WriteLine("Warning: Old settings typed model could not be deserialized from " + oldSettingsPath + ". Skipping migration.");
            return (null, false);
        }

        return (oldSettings, true);
    }

    /// <summary>
    /// A read failure becomes a FileNotFoundException and a null result becomes an
    /// InvalidOperationException, so callers only ever receive a non-null root.
    /// </summary>
    private static async Task<SettingsRoot> GetSettingsRootFromFileAsync(string settingsFilePath)
    {
        var (readOk, exactSettingsFileContent) = await TryReadFileAsync(settingsFilePath);
        if (!readOk)
        {
            Console.Error.WriteLine("Error: The settings file could not be read at path: " + settingsFilePath);
            throw new FileNotFoundException("The settings file '" + SettingFileName.Value + "' does not exist or could not be read at path: " + settingsFilePath);
        }

        var settingsRoot = GetSettingsRootFromJson(exactSettingsFileContent);
        if (settingsRoot is null)
        {
            Console.Error.WriteLine("Error: Deserialization of settings file returned null: " + settingsFilePath);
            throw new InvalidOperationException("Deserialization of settings file '" + settingsFilePath + "' returned null.");
        }

        return settingsRoot;
    }

    private static async Task WriteSettingsFile(
        WebApplication app,
        SettingsRoot settingsRoot, string successMessage, string failureMessage)
    {
        try
        {
            var logger = app.Services.GetRequiredService<ILogger<Program>>();
            logger.LogDebug("Saving updated settings file");

            // The save service is resolved inside a created scope, which is disposed after
            // SaveAsync completes.
            var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();

            using (var scope = scopeFactory.CreateScope())
            {
                var settingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
                await settingsService.SaveAsync(settingsRoot);
            }

            // Reloads the configuration sources so that values read later reflect the saved file.
            if (app.Configuration is IConfigurationRoot cfg)
                cfg.Reload();

            if (!string.IsNullOrEmpty(successMessage))
                Console.WriteLine("Information: " + successMessage);
        }
        catch (Exception writeEx)
        {
            Console.Error.WriteLine($"Error: {failureMessage}. Exception: {writeEx}");
            throw; // rethrow to stop the app startup
        }
    }

    /// <summary>
    /// Both conditions must hold: the legacy version is exactly 1.7 and the current version is
    /// exactly 2.0.0. A null legacy Version fails the first test.
    /// </summary>
    private static bool EnsureVersionsMatch(SettingsRoot settingsRoot, string oldVersion)
    {
        bool settingsVersionIsNewVersion = IsOldVersion(settingsRoot.Version, NEW_VERSION);
        if (!string.Equals(oldVersion, OLD_VERSION, StringComparison.Ordinal) || !settingsVersionIsNewVersion)
        {
            Console.WriteLine(
                $"Information: Version mismatch detected. Expected old version: {OLD_VERSION}, Found: {oldVersion}. Current version: {settingsRoot.Version}. Skipping migration.");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reports the file as missing whenever Settings.json is absent; the warning is printed only
    /// when the current version is 2.0.0.
    /// </summary>
    private static bool IsOldSettingsFileMissing(SettingsRoot settingsRoot, string oldSettingsPath)
    {
        if (File.Exists(oldSettingsPath))
            return false;

        if (IsOldVersion(settingsRoot.Version, NEW_VERSION))
        {
            Console.WriteLine(
                $"Warning: Old settings file not found at {oldSettingsPath} but runtime settingsRoot.Version indicates the NEW version ({NEW_VERSION} (which is the version eligible for migration)). Skipping migration and writing updated diagnostics path only.");
        }

        return true;
    }

    /// <summary>
    /// Throws on a null model; otherwise it delegates to ConvertToNewSchema and logs the broker
    /// counts before and after.
    /// </summary>
    private static void MigrateFromLegacySettings(SettingsRoot settingsRoot, SettingsModelVersion17? oldModel, ILogger? logger = null)
    {
        if (oldModel is null)
        {
            Console.Error.WriteLine("Error: No old settings content available. Migration cannot proceed.");
            throw new InvalidOperationException("Migration failed: no old settings content available. Cannot migrate settings.");
        }

        Console.WriteLine($"Information: Performing typed-model based migration for {oldModel.Brokers?.Count ?? 0} brokers");
        try
        {
            oldModel.ConvertToNewSchema(settingsRoot, logger);
            Console.WriteLine($"Information: Migration complete. Total brokers migrated: {settingsRoot.Settings!.Monitoring.Brokers?.Count ?? 0}");
            Console.WriteLine("Information: Settings version updated from " + oldModel.Version + " to " + settingsRoot.Version);
            // No JSON node operations here. Only typed configuration handling.
        }
        catch (Exception conversionEx)
        {
            Console.Error.WriteLine($"Error: Failed to migrate settings using typed model. Exception: {conversionEx}");
            throw; // rethrow to stop the app startup
        }
    }

    /// <summary>
    /// Decrypts old DPAPI-protected strings from appsettings.json.
    /// This is ONLY used for migrating from version 1.x to 2.0.1.
    /// Uses the old hardcoded entropy that was embedded in the application.
    /// </summary>
    /// <param name="encryptedString">The Base64-encoded encrypted string</param>
    /// <returns>The decrypted string, or null if decryption fails</returns>
    public static string DecryptOldString(this string encryptedString)
    {
        // Comma-separated decimal byte values, parsed below into the entropy array passed to
        // Unprotect.
        var oldEntropy = "<comma-separated-legacy-entropy-bytes>";

        // Null, empty or whitespace input is returned unchanged.
        if (string.IsNullOrWhiteSpace(encryptedString))
            return encryptedString;

        // DPAPI exists only on Windows. Elsewhere, a value that looks protected yields null and
        // anything else passes through as plain text.
        if (!OperatingSystem.IsWindows())
        {
            return LooksLikeProtectedValue(encryptedString) ? null : encryptedString;
        }

        try
        {
            var entropyBytes = oldEntropy
                .Split(',')
                .Select(v => byte.Parse(v, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture))
                .ToArray();

            // Malformed Base64 throws FormatException, which the general catch below handles.
            var decryptedBytes = Convert.FromBase64String(encryptedString);
            // Uses CurrentUser scope, so this succeeds only under the account that protected the
            // value.
            var bytes = ProtectedData.Unprotect(decryptedBytes, entropyBytes, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(bytes);
        }
        catch (CryptographicException)
        {
            // Migration: Decryption failed, value might not be encrypted. Return null.
            return null;
        }
        catch (Exception)
        {
            // Reached on non-crypto failures such as bad Base64: a long Base64-like value becomes
            // null, and anything else is kept as plain text.
            return LooksLikeProtectedValue(encryptedString) ? null : encryptedString;
        }
    }

    /// <summary>
    /// True for strings of at least 100 characters made only of ASCII letters, digits, '+', '/' or
    /// '='. For example, a 120-character Base64 blob matches and "guest" does not.
    /// </summary>
    private static bool LooksLikeProtectedValue(string value)
    {
        return value.Length >= MinimumProtectedValueLength &&
            value.All(character => char.IsAsciiLetterOrDigit(character) || character is '+' or '/' or '=');
    }
}
