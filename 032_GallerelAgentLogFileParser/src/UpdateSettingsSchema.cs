using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

using Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser;
using Gallerel.Libraries.SettingsProtection;

using Serilog.Events;

using SettingsModel14 = Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit.SettingsModel14;

namespace Gallerel.Agent.LogFileParser;

/// <summary>
/// Startup schema upgrade chain run in a fixed order: diagnostics fix-up, then 2.0.0 to 2.0.1 from
/// the legacy file, then 2.0.1 to 9.0.0. Each step checks the version the previous one may have
/// just set, so a 2.0.0 file reaches 9.0.0 in a single run.
/// </summary>
public static class UpdateSettingsSchema
{
    private const string LegacySettingsFileName = "Settings.json";
    private const string LegacyVersion = "1.4";
    private const string SchemaVersion200 = "2.0.0";
    private const string SchemaVersion201 = "2.0.1";
    private const string SettingsEncryptionVersion = "9.0.0";

    // Minimum length for an encrypted protected value.
    // Short plaintext values like "Database1" fall below and are treated as already plaintext.
    private const int MinimumProtectedValueLength = 100;

    /// <summary>
    /// Attempts to decrypt a string that was encrypted with <see cref="ProtectedData"/> using the legacy
    /// salt and <see cref="DataProtectionScope.CurrentUser"/> scope. If the string does not look like a
    /// base64-encoded ciphertext, it is returned unchanged.
    /// </summary>
    /// <param name="encryptedString">The protected value read from the legacy <c>Settings.json</c>.</param>
    /// <returns>
    /// The decrypted plaintext; the original input when it is not recognised as a protected value;
    /// or <see langword="null"/> when the input looks protected but cannot be decrypted on the current host.
    /// </returns>
    public static string? DecryptOldString(this string encryptedString)
    {
        // If the string is null or empty, return it as is.
        if (string.IsNullOrWhiteSpace(encryptedString))
        {
            return encryptedString;
        }

        // A value that decodes as base64 but fails to unprotect is caught as
        // CryptographicException and becomes null, never the raw ciphertext.
        try
        {
            // Use the old salt and DataProtectionScope.CurrentUser
            byte[] salt = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00]; // Old salt (placeholder)

            // First try to decode as base64
            byte[] encryptedBytes = Convert.FromBase64String(encryptedString);
            byte[] decryptedBytes = ProtectedData.Unprotect(encryptedBytes, salt, DataProtectionScope.CurrentUser);
            string decryptedString = Encoding.UTF8.GetString(decryptedBytes);
            return decryptedString;
        }
        catch (CryptographicException)
        {
            // String looked like a protected value but cannot be decrypted on this host.
            // Return null so the caller can distinguish this from "value is already plaintext".
            return null;
        }
        catch (Exception)
        {
            // The string is not base64-encoded or some other error occurred.
            // If it looks like a protected value (long base64/alphabet-heavy), surface as null
            // rather than returning ciphertext as "plaintext". Otherwise assume the value is
            // already plaintext and return it unchanged (e.g. short values like "Database1").
            return LooksLikeProtectedValue(encryptedString) ? null : encryptedString;
        }
    }

    /// <summary>
    /// Heuristic only: true when the value is at least MinimumProtectedValueLength characters and
    /// uses only base64 characters. A 99-character base64 string counts as plaintext.
    /// </summary>
    private static bool LooksLikeProtectedValue(string value)
    {
        if (value.Length < MinimumProtectedValueLength)
        {
            return false;
        }

        // Base64 alphabet: letters, digits, '+', '/' and the '=' padding character.
        return value.All(character =>
            char.IsAsciiLetterOrDigit(character)
            || character is '+' or '/' or '=');
    }

    /// <summary>
    /// Throws when the current settings file is missing or deserializes to null. The legacy file is
    /// optional.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        string appSettingsPath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);

        if (!File.Exists(appSettingsPath))
        {
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {appSettingsPath}");
        }

        string appSettings = await File.ReadAllTextAsync(appSettingsPath);
        SettingsRoot settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(appSettings) ?? throw new ArgumentNullException(nameof(settingsRoot), $"Deserialization of settings file '{appSettingsPath}' returned null.");

        // Runs before the version steps so that a missing Serilog section is created before
        // MigrateDebugFlag writes into MinimumLevel.Override.
        bool updated = EnsureDiagnosticsFilePath(settingsRoot, app);

        LegacyMigrationResult legacyMigration = await MigrateFromLegacyAsync(app, settingsRoot);
        updated |= legacyMigration.Changed;

        // Must follow the legacy migration, which can set the version to 2.0.1 that this step then
        // raises to 9.0.0.
        updated |= UpdateFrom201To900(settingsRoot);

        // Nothing is written when no step changed anything, so an up-to-date file is left
        // untouched on every start.
        if (updated)
        {
            await SaveAndReloadAsync(settingsRoot, app);
        }

        // Only retire the legacy settings file once we have actually migrated it. Other reasons for
        // `updated == true` (for example, the diagnostics file path fix-up) must not leave the agent
        // without a settings file to start from.
        if (legacyMigration.LegacyFileConsumed)
        {
            string legacyPath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);
            if (File.Exists(legacyPath))
            {
                // Runs only after the save above, so the legacy file stays in place if saving
                // throws. An existing .backup is overwritten.
                File.Move(legacyPath, legacyPath + ".backup", overwrite: true);
            }
        }
    }

    /// <summary>
    /// Callout service 2.0.1 → 9.0.0: rewritten for the protected settings baseline. Re-saving the
    /// settings file encrypts the sensitive `ConnectionStrings` section via the configured
    /// <see cref="ISaveProtectedSettingsService"/>; the actual rewrite happens in
    /// <see cref="SaveAndReloadAsync(SettingsRoot, WebApplication)"/> when the caller sees that this
    /// method returned <c>true</c>.
    /// </summary>
    private static bool UpdateFrom201To900(SettingsRoot settingsRoot)
    {
        // Applies only at exactly 2.0.1. Any other version, including one already at 9.0.0, is
        // left alone. That keeps the step idempotent.
        if (settingsRoot.Version != SchemaVersion201)
        {
            return false;
        }

        settingsRoot.Version = SettingsEncryptionVersion;
        return true;
    }

    /// <summary>
    /// Migrates application settings from the legacy version (1.4) to schema version 2.0.1.
    /// </summary>
    private static async Task<LegacyMigrationResult> MigrateFromLegacyAsync(WebApplication app, SettingsRoot settingsRoot)
    {
        string legacySettingsFilePath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);
        bool legacyMigrationSucceeded = false;

        // Only 2.0.0 files take part. Files at 2.0.1 or later never read the legacy file.
        if (settingsRoot.Version != SchemaVersion200)
        {
            return LegacyMigrationResult.NoChanges;
        }

        // With no legacy file the version still advances, so this branch is not retried on every
        // start.
        if (!File.Exists(legacySettingsFilePath))
        {
            // Advance the schema version so the caller persists it. The legacy file does not
            // exist, so it cannot be "consumed".
            settingsRoot.Version = SchemaVersion201;
            return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: false);
        }

        // Read the legacy settings file
        string oldSettingsContent = await File.ReadAllTextAsync(legacySettingsFilePath);
        SettingsModel14 oldSettingsModel = JsonSerializer.Deserialize<SettingsModel14>(oldSettingsContent) ?? throw new ArgumentNullException(nameof(oldSettingsModel), "Deserialization of old settings returned null.");
        // When the legacy file's version is not 1.4, nothing is copied, but the version still
        // advances to 2.0.1 so this branch is not retried on every start.
        if (oldSettingsModel.Version == LegacyVersion && settingsRoot.Version == SchemaVersion200)
        {
            settingsRoot.Environment = oldSettingsModel.Environment ?? string.Empty;
            MigrateDebugFlag(oldSettingsModel, settingsRoot);

            // Migrate Applications
            settingsRoot.Settings.Monitoring.Applications = [.. oldSettingsModel.Applications?.Select(a => new Gallerel.Agent.LogFileParser.Settings.Application
            {
                ApplicationId = a.ApplicationId,
                Name = a.Name,
                Description = a.Description
            }) ?? []];

            // Migrate LogFileEvents
            settingsRoot.Settings.Monitoring.LogFileEvents = [.. oldSettingsModel.LogFileEvents?.Select(lfe => new LogFileEvent
            {
                ConfigurationId = Guid.NewGuid(),
                ApplicationId = lfe.ApplicationId,
                Enabled = lfe.Enabled,
                Name = lfe.Name,
                Folder = lfe.Folder,
                WarningTimeSpan = lfe.WarningTimeSpan,
                ErrorTimeSpan = lfe.ErrorTimeSpan,
                Filter = lfe.Filter,
                IncludeFileByTime = (IncludeFileByTime?)lfe.IncludeFileByTime,
                IncludeFileTimeSpan = lfe.IncludeFileTimeSpan,
                IncludeChildFolder = lfe.IncludeChildFolder,
                ChildFolderRegexFilter = lfe.ChildFolderRegexFilter,
                StartMatch = ConvertRegexMatch(lfe.StartMatch),
                EndMatch = ConvertRegexMatch(lfe.EndMatch),
                Description = lfe.Description,
                ClearDateTime = lfe.ClearDateTime
            }) ?? []];

            // Migrate LogFiles
            settingsRoot.Settings.Monitoring.LogFiles = [.. oldSettingsModel.LogFiles?.Select(lf => new LogFile
            {
                ConfigurationId = Guid.NewGuid(),
                ApplicationId = lf.ApplicationId,
                Enabled = lf.Enabled,
                Name = lf.Name,
                Folder = lf.Folder,
                WarningTimeSpan = lf.WarningTimeSpan,
                ErrorTimeSpan = lf.ErrorTimeSpan,
                Filter = lf.Filter,
                IncludeFileByTime = (IncludeFileByTime?)lf.IncludeFileByTime,
                IncludeFileTimeSpan = lf.IncludeFileTimeSpan,
                IncludeChildFolder = lf.IncludeChildFolder,
                ChildFolderRegexFilter = lf.ChildFolderRegexFilter,
                Match = ConvertRegexMatch(lf.Match),
                IsDateMatch = lf.IsDateMatch,
                Description = lf.Description,
                ClearDateTime = lf.ClearDateTime
            }) ?? []];

            settingsRoot.Version = SchemaVersion201;
            legacyMigrationSucceeded = true;
        }

        settingsRoot.Version = SchemaVersion201;
        return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: legacyMigrationSucceeded);
    }

    private static async Task SaveAndReloadAsync(SettingsRoot settingsRoot, WebApplication app)
    {
        ILogger<Program> logger = app.Services.GetRequiredService<ILogger<Program>>();

        logger.LogDebug("Saving updated settings file");

        // Callout service 2.0.1 → 9.0.0: re-save through ISaveProtectedSettingsService so the
        // JSON on disk is the encrypted form.
        IServiceScopeFactory scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();
        // The save service is resolved in its own scope, so it may be registered as scoped even
        // though this runs outside any request.
        using (IServiceScope scope = scopeFactory.CreateScope())
        {
            ISaveProtectedSettingsService saveService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

            await saveService.SaveAsync(settingsRoot);
        }

        // Reload lets configuration consumers see the rewritten file. It is skipped when
        // Configuration is not an IConfigurationRoot.
        if (app.Configuration is IConfigurationRoot configurationRoot)
        {
            logger.LogDebug("Reloading configuration to reflect updated settings file.");
            configurationRoot.Reload();
        }
    }

    /// <summary>
    /// Legacy schema 1.4 stored a boolean <c>Debug</c> flag at the root level: <c>Debug=true</c>
    /// implied the Gallerel runtime logger should log at <c>Debug</c> granularity, while
    /// <c>Debug=false</c> implied <c>Error</c>. The modern schema (2.0.1) replaces that flag with
    /// an explicit <c>MinimumLevel.Override["Gallerel"]</c> entry. Without this migration,
    /// upgrades silently drop the operator's intent.
    /// </summary>
    private static void MigrateDebugFlag(SettingsModel14 oldSettingsModel, SettingsRoot settingsRoot)
    {
        // Debug=true maps to "Debug" and false maps to "Error". The key is nameof(Gallerel), i.e.
        // "Gallerel", which matches the default override key.
        string gallerelLevel = oldSettingsModel.Debug ? nameof(LogEventLevel.Debug) : nameof(LogEventLevel.Error);
        // Needed because a deserialized MinimumLevel can carry a null Override.
        settingsRoot.Serilog.LogLevel.MinimumLevel.Override ??= [];
        settingsRoot.Serilog.LogLevel.MinimumLevel.Override[nameof(Gallerel)] = gallerelLevel;
    }

    private static Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.RegexMatch? ConvertRegexMatch(Gallerel.Agent.LogFileParser.Settings.OldSettingsModelSchemaBeforeDevKit.RegexMatch? oldMatch)
    {
        if (oldMatch == null)
        {
            return null;
        }

        return new Gallerel.Agent.LogFileParser.Models.Settings.LogFileParser.RegexMatch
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

    private static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        ILogger<Program> logger = app.Services.GetRequiredService<ILogger<Program>>();
        // Any exception here is logged and reported as no change, so startup migration continues
        // with whatever was partly initialized.
        try
        {
            bool updated = false;

            // Define the new diagnostics file path
            string newDiagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

            // Ensure Serilog settings are initialized
            if (settingsRoot.Serilog == null)
            {
                settingsRoot.Serilog = new Gallerel.Libraries.Agent.Settings.SerilogSettingsModel();
                updated = true;

                logger.LogDebug("Serilog settings were null, initializing new SerilogSettingsModel.");
            }

            if (settingsRoot.Serilog.LogLevel == null)
            {
                settingsRoot.Serilog.LogLevel = new Gallerel.Libraries.Agent.Settings.LogLevel();
                updated = true;
                logger.LogDebug("Serilog LogLevel settings were null, initializing new LogLevel.");
            }

            if (settingsRoot.Serilog.LogLevel.MinimumLevel == null)
            {
                settingsRoot.Serilog.LogLevel.MinimumLevel = new Gallerel.Libraries.Agent.Settings.MinimumLevel
                {
                    Default = "Error",
                    Override = new Dictionary<string, string>()
                    {
                        { "Gallerel", "Error" }
                    }
                };
                updated = true;
                logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
            }

            if (settingsRoot.Serilog.LogLevel.Enrich == null)
            {
                settingsRoot.Serilog.LogLevel.Enrich = new List<string>()
                {
                    "FromLogContext",
                    "WithThreadId"
                };
                updated = true;
                logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
            }

            // Find the 'File' sink in WriteTo
            var fileSink = settingsRoot.Serilog.LogLevel.WriteTo?.FirstOrDefault(wt => wt.Name == "File");
            // When the File sink or its path is missing, the whole WriteTo list is replaced with
            // File and Console defaults. Any other configured sinks are discarded.
            if (fileSink == null || fileSink.Args == null || !fileSink.Args.TryGetValue("path", out var existingPath))
            {
                // Ensure WriteTo and Args are initialized
                settingsRoot.Serilog.LogLevel.WriteTo = new List<Gallerel.Libraries.Agent.Settings.WriteTo>
                {
                    new Gallerel.Libraries.Agent.Settings.WriteTo
                    {
                        Name = "File",
                        Args = new Dictionary<string, string>
                        {
                            { "fileSizeLimitBytes", "52428800" },
                            { "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
                            { "path", newDiagnosticsFilePath },
                            { "retainedFileCountLimit", "5" },
                            {  "rollOnFileSizeLimit", "True" }
                        }
                    },
                    new Gallerel.Libraries.Agent.Settings.WriteTo
                    {
                        Name = "Console",
                        Args = new Dictionary<string, string>
                        {
                            { "outputTemplate", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" },
                            { "theme", "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console" }
                        }
                    },
                };

                fileSink = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");

                updated = true;
                logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
            }

            // Non-null here: either TryGetValue found "path" or the defaults above just set it.
            existingPath = fileSink!.Args!["path"];

            // Only update if the path has changed
            if (!string.Equals(existingPath, newDiagnosticsFilePath, StringComparison.OrdinalIgnoreCase))
            {
                fileSink.Args["path"] = newDiagnosticsFilePath;
                updated = true;
                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", existingPath, newDiagnosticsFilePath);
            }

            return updated;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Failed to update diagnostics file path. Migration will continue.");
            return false;
        }
    }

    /// <summary>
    /// Outcome of <see cref="MigrateFromLegacyAsync(WebApplication, SettingsRoot)"/>.
    /// </summary>
    /// <param name="Changed">Whether the in-memory <see cref="SettingsRoot"/> was modified and should be persisted.</param>
    /// <param name="LegacyFileConsumed">
    /// Whether the legacy <c>Settings.json</c> file was actually migrated and should be moved to
    /// <c>Settings.json.backup</c>. Other paths in <see cref="UpdateToSettingsSchemaVersionAsync"/>
    /// may set <c>Changed</c> to <c>true</c> (for example, the diagnostics-path fix-up) without
    /// having consumed the legacy file.
    /// </param>
    private readonly record struct LegacyMigrationResult(bool Changed, bool LegacyFileConsumed)
    {
        /// <summary>
        /// Changed=false and LegacyFileConsumed=false: nothing to save and no file to retire.
        /// </summary>
        public static LegacyMigrationResult NoChanges => new(false, false);
    }
}
