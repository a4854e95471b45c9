/*
 * Brings the agent's settings file up to the current schema at startup.
 * UpdateToSettingsSchemaVersionAsync reads and deserializes the file, repairs the Serilog
 * diagnostics section, then runs the version steps in a fixed order: legacy import, 2.0.1 to
 * 2.0.2, then 2.0.2 to 9.0.0. Each step acts only when the version equals the one it expects and
 * reports whether it changed anything, so a single start can walk 2.0.0 through to 9.0.0. The file
 * is saved and configuration reloaded once, only if some step reported a change. DecryptOldString
 * is also used by the schema conversion extensions to recover legacy passwords.
 */
using Gallerel.Agent.IBM.Settings.OldSettingsModelSchemaBeforeDevKit;
using Gallerel.Libraries.SettingsProtection;
using System.Security.Cryptography;
using System.Text.Json;

namespace Gallerel.Agent.IBM;

/// <summary>
/// Settings schema migration routines for Gallerel.Agent.IBM.
/// </summary>
/// <remarks>
/// During startup the settings file is migrated step by step from earlier schema versions
/// to the current schema version. Settings from the legacy schema 1.6 are read from a separate
/// settings file when it exists. The updated settings are saved and the configuration is reloaded.
/// </remarks>
public static class UpdateSettingsSchema
{        
    /// <summary>
    /// Name of the legacy 1.6 settings file, resolved against the content root alongside the
    /// current settings file.
    /// </summary>
    private const string LegacySettingsFileName = "Settings.json";

    private const string SchemaVersion200 = "2.0.0";
    private const string SchemaVersion201 = "2.0.1";
    private const string SchemaVersion202 = "2.0.2";

    /// <summary>
    /// Changed tells the caller a save is needed; LegacyFileConsumed is true only when
    /// ConvertToNewSchema itself advanced the version, meaning the legacy contents were actually
    /// imported.
    /// </summary>
    private readonly record struct LegacyMigrationResult(bool Changed, bool LegacyFileConsumed)
    {
        public static LegacyMigrationResult NoChanges => new(false, false);
    }

    /// <summary>
    /// The last version the migration chain writes, so a file reporting this value needs no further
    /// steps.
    /// </summary>
    public static string HighestVersion => SettingsEncryptionVersion;

    /// <summary>
    /// Base64-decodes the input, unprotects it with DPAPI for the current user and reads the bytes
    /// as UTF-8. Any failure yields null instead of throwing, including bad Base64, data protected
    /// under another account, or a platform without ProtectedData.
    /// </summary>
    public static string? DecryptOldString(this string encryptedString)
    {
        try
        {
            // Unprotect succeeds only if this entropy matches the bytes used when the value was
            // protected.
            var entropy = new byte[]
            {
                0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
            };

            var protectedBytes = Convert.FromBase64String(encryptedString);
            var unprotectedBytes = ProtectedData.Unprotect(protectedBytes, entropy, DataProtectionScope.CurrentUser);
            
            var decryptedString = System.Text.Encoding.UTF8.GetString(unprotectedBytes);
            
            return decryptedString;
        }
        catch (Exception _)
        {            
            // Callers treat null as "no password"; the conversion extensions turn it into an empty
            // string.
            return null;
        }       
    }

    const string SettingsEncryptionVersion = "9.0.0";

    /// <summary>
    /// Throws if the settings file is missing or deserializes to null; exceptions from the
    /// migration steps or the save are not caught here.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {        
        var _filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);
        if (!File.Exists(_filePath))
        {
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {_filePath}");
        }

        var appSettingsJson = await File.ReadAllTextAsync(_filePath);
        SettingsRoot settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(appSettingsJson) ?? throw new ArgumentNullException(nameof(settingsRoot), $"Deserialization of settings file '{_filePath}' returned null.");

        // Runs before and independently of the version checks, so even a fully migrated file gets
        // its log path corrected.
        var updated = EnsureDiagnosticsFilePath(settingsRoot, app);

        var migrationResult = await MigrateFromLegacyAsync(app, settingsRoot, appSettingsJson);
        updated |= migrationResult.Changed;

        // These must run after the legacy step: for example, a 2.0.0 file is moved to 2.0.1 there,
        // then to 2.0.2 here, then to 9.0.0, all in one run.
        updated |= UpdateFrom201To202(settingsRoot);
        updated |= UpdateFrom202To900(settingsRoot);

        // Skipping the save when nothing changed avoids rewriting the settings file on every
        // start.
        if (updated)
        {
            await SaveAndReloadAsync(settingsRoot, app);
        }
    }

    private static async Task<LegacyMigrationResult> MigrateFromLegacyAsync(WebApplication app, SettingsRoot settingsRoot, string appSettingsJson)
    {
        // Any version other than 2.0.0, including files already at 9.0.0, passes through
        // untouched.
        if (settingsRoot.Version != SchemaVersion200)
        {
            // Only migrate from the first legacy schema version.
            return LegacyMigrationResult.NoChanges;
        }

        var legacyPath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);
        
        // Without a legacy file there are no queue managers to import, so the version jumps
        // straight to 2.0.1.
        if (!File.Exists(legacyPath))
        {
            // No legacy file found
            
            // They have no local queue managers. so skip to v2.0.1!

            settingsRoot.Version = SchemaVersion201;

            return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: false);
        }

        var json = await File.ReadAllTextAsync(legacyPath);
        // A legacy file containing just the JSON literal null deserializes to null and aborts
        // startup with this exception.
        SettingsModelVersion16 oldSettingsModel = System.Text.Json.JsonSerializer.Deserialize<SettingsModelVersion16>(json)
                               ?? throw new ArgumentNullException(nameof(oldSettingsModel), "Deserialization of old settings returned null.");
        
        var jObject = Newtonsoft.Json.Linq.JObject.Parse(appSettingsJson);

        // Copies queue managers and sets 2.0.1 only when the legacy model reports "1.6" and the
        // root is still at 2.0.0; otherwise the root is left unchanged.
        oldSettingsModel.ConvertToNewSchema(settingsRoot, jObject);

        // Captured before the version is overwritten below, because afterwards it would always
        // read 2.0.1.
        var hasAdvanced = settingsRoot.Version == SchemaVersion201;

        // A legacy file at another version copies nothing, but the version still advances so this
        // branch is not retried on every start.
        settingsRoot.Version = SchemaVersion201;

        return new LegacyMigrationResult(Changed: true, LegacyFileConsumed: hasAdvanced);
    }
    
    private static async Task SaveAndReloadAsync(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        logger.LogDebug("Saving updated settings file");

        var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();
        // The save service is resolved inside a created scope, which also allows a scoped
        // registration; the scope is disposed once the save completes.
        using (var scope = scopeFactory.CreateScope())
        {
            var saveProtectedSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            await saveProtectedSettingsService.SaveAsync(settingsRoot);
        }

        // Reloading makes readers of IConfiguration see the values just written instead of those
        // loaded at startup.
        if (app.Configuration is Microsoft.Extensions.Configuration.IConfigurationRoot configurationRoot)
        {
            logger.LogDebug("Reloading configuration to reflect updated settings file.");
            configurationRoot.Reload();
        }
    }

    /// <summary>
    /// Fills any missing Serilog sections with defaults and forces the File sink path to
    /// DiagnosticsFiles/diagnostic.log.json under the content root. Exceptions are logged and false
    /// is returned so startup continues; edits made before the failure stay in settingsRoot and are
    /// saved only if a later step reports a change.
    /// </summary>
    private static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        try
        {
            var updated = false;
            // Ensure that the diagnosticFilePath is always per the latest defaults
            var newDiagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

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

            if(settingsRoot.Serilog.LogLevel.MinimumLevel == null)
            {
                settingsRoot.Serilog.LogLevel.MinimumLevel = new Gallerel.Libraries.Agent.Settings.MinimumLevel
                {
                    Default = "Error",
                    Override = new Dictionary<string, string> {
                        { "Gallerel", "Error" }
                    }
                };
                updated = true;
                logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
            }

            if (settingsRoot.Serilog.LogLevel.Enrich == null)
            {
                settingsRoot.Serilog.LogLevel.Enrich = new List<string>
                {
                    "FromLogContext",
                    "WithThreadId",
                };
                updated = true;
                logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
            }

            var writeToFile = settingsRoot.Serilog.LogLevel.WriteTo?.FirstOrDefault(wt => wt.Name == "File");
            // When no File sink with a path argument exists, the whole WriteTo list is replaced by
            // default File and Console sinks, so any other sinks listed there are dropped.
            if (writeToFile == null || writeToFile.Args == null || !writeToFile.Args.TryGetValue("path", out var _))
            {
                settingsRoot.Serilog.LogLevel.WriteTo = new List<Gallerel.Libraries.Agent.Settings.WriteTo>
                {
                    new()
                    {
                        Name = "File",
                        Args = new Dictionary<string, string>
                        {
                            { "fileSizeLimitBytes", "52428800" },
                            { "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
                            { "path", newDiagnosticsFilePath },
                            { "retainedFileCountLimit", "5" },
                            { "rollOnFileSizeLimit", "True" }
                        }
                    },
                    new()
                    {
                        Name = "Console",
                        Args = new Dictionary<string, string>
                        {
                            { "outputTemplate", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" },
                            { "theme", "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console" }
                        }
                    }
                };
                // Re-fetched so the path check below works on the new entry; its path already
                // matches, so that check changes nothing further.
                writeToFile = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");
                updated = true;
                logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
            }

            // Both branches above guarantee the File entry has Args containing "path", which
            // justifies the null-forgiving operators.
            var diagnosticsFilePath = writeToFile!.Args!["path"];

            // Comparison ignores case, so a stored path differing only in letter case is kept; a
            // path under a moved content root is rewritten.
            if (!string.Equals(diagnosticsFilePath, newDiagnosticsFilePath, StringComparison.OrdinalIgnoreCase))
            {
                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", diagnosticsFilePath, newDiagnosticsFilePath);
                writeToFile.Args!["path"] = newDiagnosticsFilePath;
                    updated = true;              
            }

            return updated;
        }
        catch(Exception exc)
        {
            logger.LogError(exc, "Failed to update diagnostics file path. Migration will continue.");
            return false;
        }
    }
    // 2.0.1 -> 2.0.2 added UseLazyLoading (default to false to be safe)
    private static bool UpdateFrom201To202(SettingsRoot settingsRoot)
    {
        // Acts only at exactly 2.0.1, and always sets UseLazyLoading to false regardless of any
        // existing value.
        if (settingsRoot.Version != SchemaVersion201)
        {
            return false;
        }

        settingsRoot.UseLazyLoading = false;
        settingsRoot.Version = SchemaVersion202;
        return true;
    }

    // 2.0.2 -> 9.0.0 
    private static bool UpdateFrom202To900(SettingsRoot settingsRoot)
    {
        // Only the version changes in this step; no other settings are touched.
        if (settingsRoot.Version != SchemaVersion202)
        {
            return false;
        }

        settingsRoot.Version = SettingsEncryptionVersion;
        return true;
    }
}
