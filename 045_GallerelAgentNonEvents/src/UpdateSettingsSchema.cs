/*
 * Brings the agent's stored settings file up to schema 9.3.0 at startup, in a fixed order. The
 * public entry point reads the persisted JSON (from the protected-settings service, else from the
 * plain file) and rejects unknown versions and unusable parallelism before anything changes. It
 * then runs each version step in turn; each step acts only when the version equals its own source,
 * so one run can walk a file through several versions. Logging defaults, minimum intervals and
 * distinct ids follow, and every step's "changed" flag is ORed so the file is saved and
 * configuration reloaded only when something moved. Last, a freshly imported legacy Settings.json
 * is retired, or leftovers of an earlier import are reconciled.
 */
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.NonEvents.Models.Settings;
using Gallerel.Agent.NonEvents.Services;
using Gallerel.Agent.NonEvents.Settings;
using Gallerel.Agent.NonEvents.Settings.LegacySettings;
using Gallerel.Libraries.SettingsProtection;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace Gallerel.Agent.NonEvents;

/// <summary>
/// Old settings updater for Gallerel Agent.
/// Ensures that the settings file is updated to the latest schema version if necessary.
/// </summary>
public static class UpdateSettingsSchema
{
    /// <summary>
    /// All three legacy names resolve in the content root: the imported file, the verbatim working
    /// copy taken before import, and the backup name the file is renamed to once retired.
    /// </summary>
    const string LegacySettingsFileName = "Settings.json";
    const string LegacyWorkingCopyFileName = $"{LegacySettingsFileName}.migrating";
    const string LegacyBackupFileName = $"{LegacySettingsFileName}.backup";

    /// <summary>
    /// Reverses Windows DPAPI protection (current-user scope) of a Base64 value from an older
    /// settings file. Null or whitespace input comes back unchanged; a protected value that cannot
    /// be read becomes null; a plain-text value comes back as is.
    /// </summary>
    public static string? DecryptOldString(this string encryptedString)
    {
        if (string.IsNullOrWhiteSpace(encryptedString))
        {
            return encryptedString;
        }

        // Off Windows no decryption is tried: anything that looks like ciphertext becomes null, so
        // ciphertext is not returned as though it were the plain value.
        if (!OperatingSystem.IsWindows())
        {
            return LooksLikeProtectedValue(encryptedString) ? null : encryptedString;
        }

        try
        {
            // Unique entropy value used during encryption - must match the value used when encrypting
            byte[] entropy = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];

            // Decode and decrypt the protected value
            byte[] protectedData = Convert.FromBase64String(encryptedString);
            // Entropy and scope must equal those used when the value was protected; otherwise
            // Unprotect throws CryptographicException and null is returned by the handler below.
            byte[] decrypted = ProtectedData.Unprotect(protectedData, entropy, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }
        catch (CryptographicException)
        {
            // A protected value that the current user cannot decrypt.
            return null;
        }
        catch (Exception)
        {
            // Not decodable: hand the value back unless it looks like protected ciphertext.
            return LooksLikeProtectedValue(encryptedString) ? null : encryptedString;
        }
    }

    /// <summary>
    /// Heuristic for ciphertext: at least 100 characters, all from the Base64 alphabet. Example: a
    /// 120-character Base64 blob gives true; a short password such as 'abc+/=' gives false on
    /// length; a 150-character string containing a space or '-' gives false on alphabet.
    /// </summary>
    static bool LooksLikeProtectedValue(string value) =>
        value.Length >= MinimumProtectedValueLength && value.All(character =>
            char.IsAsciiLetterOrDigit(character) || character is '+' or '/' or '=');

    /// <summary>
    /// Values shorter than this are never treated as ciphertext, so short Base64-looking plain
    /// values survive both the non-Windows path and the decode-failure path.
    /// </summary>
    const int MinimumProtectedValueLength = 100;

    /// <summary>
    /// Updates an existing settings file to match the current schema version.
    /// </summary>
    [RequiresUnreferencedCode("This method uses reflection to serialize and deserialize settings files, which may not be compatible with all .NET native AOT scenarios.")]
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        // GetService may return null, so every later step accepts a null logger; Log still writes
        // each message to the console.
        var logger = app.Services.GetService<ILogger<Program>>();
        try
        {
            // Any failure is logged as critical and rethrown unchanged, so the caller still sees
            // the original exception.
            await app.UpdateToSettingsSchemaVersionAsync(logger);
        }
        catch (Exception ex)
        {
            logger?.LogCritical(ex, "{Message}", ex.Message);
            throw;
        }
    }

    [RequiresUnreferencedCode("This method uses reflection to serialize and deserialize settings files, which may not be compatible with all .NET native AOT scenarios.")]
    static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app, ILogger? logger)
    {
        // Both the bound model and the raw JSON text are kept: the 9.0.0 and 9.0.1 steps reread
        // the raw text to recover values the current model no longer binds where they used to be.
        var document = await GetAppSettings(app);
        var settingsRoot = document.SettingsRoot;
        var appSettingsJson = document.Json;

        // The version check runs first so an unknown version throws before anything is altered;
        // the flags are combined with |= rather than ||, so every later step still runs after an
        // earlier one reported a change.
        var updatedSettings = EnsureKnownSchemaVersion(settingsRoot, logger);
        updatedSettings |= NormalizeSettingsRoot(settingsRoot);

        // The view workers parallelise their cycle's poll set across the configured
        // parallelism, so a value below one would make that pipeline do no work at all.
        EnsureUsableViewParallelism(settingsRoot.Settings.Monitoring.MonitorPipelinesConfiguration);

        // The legacy import runs before the version steps because it rewrites the settings; the
        // raw JSON was read before the import and no longer describes the imported settings, which
        // is why later steps receive LegacyMigrationSucceeded.
        var migrationResult = await MigrateFrom300To301Async(app, settingsRoot, logger);
        updatedSettings |= migrationResult.UpdatedSettings;

        // Each step returns false unless the version equals its own source, so they must stay in
        // ascending order. Example: a 9.0.1 file skips this step and the next, becomes 9.0.2 in
        // the step after, then 9.3.0 in the last.
        updatedSettings |= MigrateFrom301To900(settingsRoot, logger);
        updatedSettings |= MigrateFrom900To901(settingsRoot, appSettingsJson, migrationResult.LegacyMigrationSucceeded, logger);
        updatedSettings |= MigrateFrom901To902(settingsRoot, appSettingsJson, migrationResult.LegacyMigrationSucceeded, logger);
        updatedSettings |= MigrateFrom902To930(settingsRoot, logger);

        // Nothing has been saved yet at this point, so throwing here leaves the file on disk as it
        // was read.
        if (settingsRoot.Version != "9.3.0")
        {
            // The known-schema table and the chain above drifted apart; running the agent on
            // an unmigrated file would leave its settings in the wrong format.
            throw new InvalidOperationException(
                $"Settings migration stopped at schema version '{settingsRoot.Version}' instead of {"9.3.0"}: the chain " +
                $"{SettingsSchemaConversionVersions.KnownSchemaChain} is missing a step. '{SettingFileName.Value}' " +
                "was left untouched.");
        }

        // These adjustments run only on a file already at 9.3.0, so they always work on the
        // current model shape.
        updatedSettings |= ChangeTheDiagnosticsFilePath(settingsRoot, app, logger);
        // Enumerates both view lists without null checks, relying on NormalizeSettingsRoot having
        // created them earlier in this run.
        updatedSettings |= EnsureMinimumIntervals(settingsRoot.Settings.Monitoring, logger);

        // Duplicate configuration ids would poison the distinctness checks of both the
        // in-memory settings and the API, but an older settings file was never checked
        // for them. Fix here so the saved file is already valid.
        updatedSettings |= EnsureDistinctConfigurationIds(settingsRoot, logger);

        // Saving is skipped when no step reported a change, so an already current file is not
        // rewritten on every start.
        if (updatedSettings)
        {
            await SaveAppSettings(app, settingsRoot);
        }

        // After a successful import the legacy file is retired; otherwise leftovers of an
        // earlier import are reconciled.
        if (migrationResult.LegacyMigrationSucceeded)
        {
            // A successful import always sets UpdatedSettings, so this rename only happens after
            // the imported settings have been saved above.
            RetireLegacySettingsFile(app.Environment.ContentRootPath, logger);
        }
        else
        {
            ReconcileLegacySettingsFiles(settingsRoot, app.Environment.ContentRootPath, logger);
        }
    }

    /// <summary>
    /// Content from the protected-settings service wins; only when it returns null is the plain
    /// file read, and a missing file then throws FileNotFoundException naming the full path.
    /// </summary>
    static async Task<AppSettingsDocument> GetAppSettings(WebApplication app)
    {
        var filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);

        // The scope is disposed as soon as the file has been read.
        string? json;

        using (var scope = app.Services.GetRequiredService<IServiceScopeFactory>().CreateScope())
        {
            json = await scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>().ReadPersistedAsync();
        }

        if (json is null)
        {
            if (!File.Exists(filePath))
            {
                throw new FileNotFoundException("The settings file '" + SettingFileName.Value + "' does not exist at path: " + filePath);
            }

            json = await File.ReadAllTextAsync(filePath);
        }

        // A JSON document that is the literal null deserializes to null and is turned into an
        // exception here; malformed JSON throws from the serializer itself.
        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json)
            ?? throw new InvalidOperationException($"Deserialization of settings file '{filePath}' returned null.");

        return new AppSettingsDocument(settingsRoot, json);
    }

    /// <summary>
    /// Checks the schema version against the chain this migrator knows, before any step
    /// touches the file, so an unsupported version can never be half-rewritten. Returns
    /// <see langword="true"/> when the version has to be rewritten, which the caller
    /// persists like any other change.
    /// </summary>
    static bool EnsureKnownSchemaVersion(SettingsRoot settingsRoot, ILogger? logger)
    {
        // normalized is the table's canonical spelling of a known version; any version the table
        // rejects throws with a message explaining why.
        if (!SettingsSchemaConversionVersions.TryGetKnownSchemaVersion(settingsRoot.Version, out var normalized))
        {
            throw new InvalidOperationException(UnknownSchemaVersionMessage(settingsRoot.Version));
        }

        if (settingsRoot.Version == normalized)
        {
            return false;
        }

        // Known to the table, but written in a form the steps below do not compare against —
        // it is normalized once here instead of once per step.
        Log($"Settings migration: schema version '{settingsRoot.Version}' rewritten as '{normalized}'.", logger);
        settingsRoot.Version = normalized;
        return true;
    }

    /// <summary>
    /// Builds the error text for an unsupported version: one newer than 9.3.0 gets a message about
    /// downgrading, anything else, including a missing version, gets the list of migratable
    /// versions.
    /// </summary>
    static string UnknownSchemaVersionMessage(string? version)
    {
        var fileName = SettingFileName.Value;
        var latestSchemaVersion = "9.3.0";

        if (SettingsSchemaConversionVersions.IsNewerThan(version, latestSchemaVersion))
        {
            return $"'{fileName}' was written by a newer Gallerel.Agent.NonEvents (schema version '{version}'); this version " +
                   $"understands up to '{latestSchemaVersion}'. Downgrading is not supported, because settings this version does not " +
                   $"know would be lost. Install that newer version again, or restore the {fileName} from before the upgrade. " +
                   "The file was left untouched.";
        }

        var shape = string.IsNullOrWhiteSpace(version) ? "has no 'Version'" : $"has schema version '{version}'";

        return $"'{fileName}' {shape}, which Gallerel.Agent.NonEvents cannot migrate; it migrates " +
               $"{SettingsSchemaConversionVersions.KnownSchemaChain}. If 'Version' was edited by hand, restore its original " +
               $"value; otherwise restore {fileName} from a backup or the installation package. The file was left untouched.";
    }

    /// <summary>
    /// Throws when either view pipeline's parallelism is below one. Example: 0 or -3 throws; 1 or 3
    /// passes unchanged. It runs before any migration step, so a refused file is never saved.
    /// </summary>
    static void EnsureUsableViewParallelism(NonEventsPipelinesConfiguration pipelines)
    {
        void Refuse(string setting, int value)
        {
            if (value < 1)
            {
                throw new InvalidOperationException(
                    $"'{setting}' in '{SettingFileName.Value}' is {value}, but must be at least {1} " +
                    $"(default {2}, maximum {4}). The file was left untouched.");
            }
        }

        Refuse("Settings.Monitoring.MonitorPipelinesConfiguration.NonEventViewsMaxParallelism", pipelines.NonEventViewsMaxParallelism);
        Refuse("Settings.Monitoring.MonitorPipelinesConfiguration.AckNakViewsMaxParallelism", pipelines.AckNakViewsMaxParallelism);
    }

    /// <summary>
    /// Creates every missing piece of the settings model instead of assuming it is already
    /// present. Returns <see langword="true"/> when anything had to be created, so the
    /// caller persists the file: without it, hand-made or damaged files are accepted in
    /// memory and rejected again on every start, and the monitoring caches can never be
    /// built.
    /// </summary>
    static bool NormalizeSettingsRoot(SettingsRoot settingsRoot)
    {
        var changed = false;

        // Each level is created before its children are tested, so the chain of checks below never
        // dereferences a null parent.
        if (settingsRoot.Settings is null)
        {
            settingsRoot.Settings = new AgentSettingsModel();
            changed = true;
        }

        if (settingsRoot.Settings.Monitoring is null)
        {
            settingsRoot.Settings.Monitoring = new Settings.Monitoring();
            changed = true;
        }

        if (settingsRoot.Settings.Monitoring.MonitorPipelinesConfiguration is null)
        {
            settingsRoot.Settings.Monitoring.MonitorPipelinesConfiguration = new NonEventsPipelinesConfiguration();
            changed = true;
        }

        if (settingsRoot.Settings.Monitoring.AgentPerformance is null)
        {
            settingsRoot.Settings.Monitoring.AgentPerformance = new Settings.AgentPerformance();
            changed = true;
        }

        if (settingsRoot.Settings.Monitoring.NonEventViews is null)
        {
            settingsRoot.Settings.Monitoring.NonEventViews = [];
            changed = true;
        }

        if (settingsRoot.Settings.Monitoring.AckNackViews is null)
        {
            settingsRoot.Settings.Monitoring.AckNackViews = [];
            changed = true;
        }

        // A damaged or hand-trimmed 'Serilog.Override' would leave the runtime mirror reading
        // null defaults instead of the shipped override levels.
        changed |= settingsRoot.EnsureSerilogOverrideSection();

        return changed;
    }

    /// <summary>
    /// Fills in missing Serilog defaults and points the File sink at the diagnostics file.
    /// </summary>
    static bool ChangeTheDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app, ILogger? logger)
    {
        // Only the LogLevel node of the Serilog section is read and altered here.
        var serilog = settingsRoot.Serilog.LogLevel;
        var changed = false;

        // A missing default sets changed but does not return, so one call fills every gap it
        // finds.
        if (string.IsNullOrWhiteSpace(serilog.MinimumLevel.Default))
        {
            serilog.MinimumLevel.Default = "Error";
            changed = true;
            Log("Settings migration: the Serilog minimum level had no default. Setting 'Error'.", logger);
        }

        if (serilog.Enrich is null)
        {
            serilog.Enrich = ["FromLogContext", "WithThreadId"];
            changed = true;
            Log("Settings migration: the Serilog Enrich list was missing. Adding the defaults.", logger);
        }

        // The expected path is absolute and built from the content root; after the installation
        // moves, the stored path differs and is rewritten on the next start.
        var diagnosticsFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

        // With no sink list both default sinks are created, already carrying the intended path,
        // and the method returns at once.
        if (serilog.WriteTo is null)
        {
            serilog.WriteTo = DefaultSinks(diagnosticsFilePath);
            Log("Settings migration: the Serilog sink list was missing. Adding the default File and Console sinks.", logger);
            return true;
        }

        // Only the first sink named 'File' is adjusted; with none, no file sink is added and only
        // the earlier default changes count.
        var fileSink = serilog.WriteTo.FirstOrDefault(t => t.Name == "File");

        if (fileSink is null)
        {
            return changed;
        }

        fileSink.Args ??= [];

        // Comparing against the intended value stops every startup from "migrating" an already migrated file.
        var pathIsConfigured = fileSink.Args.TryGetValue("path", out var filePath);

        if (pathIsConfigured && filePath == diagnosticsFilePath)
        {
            return changed;
        }

        // A different but non-blank path is replaced without a log line; only an absent or blank
        // path is reported.
        if (!pathIsConfigured || string.IsNullOrWhiteSpace(filePath))
        {
            Log("Settings migration: the Serilog File sink had no 'path'. Adding the default.", logger);
        }

        fileSink.Args["path"] = diagnosticsFilePath;

        return true;
    }

    /// <summary>
    /// Default sinks: a rolling JSON File sink capped at 52428800 bytes (50 MiB) per file with five
    /// files retained, plus a console sink; all argument values are strings, matching how the
    /// settings file stores them.
    /// </summary>
    static List<WriteTo> DefaultSinks(string diagnosticsFilePath) =>
    [
        new WriteTo
        {
            Name = "File",
            Args = new()
            {
                ["fileSizeLimitBytes"] = "52428800",
                ["formatter"] = "Serilog.Formatting.Json.JsonFormatter, Serilog",
                ["path"] = diagnosticsFilePath,
                ["retainedFileCountLimit"] = "5",
                ["rollOnFileSizeLimit"] = "True"
            }
        },
        new WriteTo
        {
            Name = "Console",
            Args = new()
            {
                ["outputTemplate"] = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                ["theme"] = "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console"
            }
        }
    ];

    /// <summary>
    /// Raises the global monitoring interval to its minimum, and every view interval
    /// below the global one up to it.
    /// </summary>
    static bool EnsureMinimumIntervals(Settings.Monitoring monitoring, ILogger? logger)
    {
        // Example: a global 30s becomes 60s; then a view at 45s becomes 60s, a view at 0 or -5 is
        // cleared to null, and a view at 90s stays.
        const int minimumSeconds = 60;
        var changed = false;

        if (monitoring.IntervalInSeconds < minimumSeconds)
        {
            Log($"Settings migration: global monitoring interval {monitoring.IntervalInSeconds}s is below the {minimumSeconds}s minimum. Raising it to {minimumSeconds}s.", logger);
            monitoring.IntervalInSeconds = minimumSeconds;
            changed = true;
        }

        // Read after the global raise, so views are compared against the effective global
        // interval, not the stored one.
        var globalSeconds = monitoring.IntervalInSeconds;

        // A non-positive per-view interval is cleared so the view falls back to the global
        // one; a positive one below the global interval is raised to it.
        foreach (var view in monitoring.NonEventViews.Cast<BaseView>().Concat(monitoring.AckNackViews))
        {
            // Both view kinds are walked in one loop through their shared base type, which is why
            // Cast is applied to the first list.
            switch (view.IntervalInSeconds)
            {
                // A null interval already means the view uses the global one, so nothing is done.
                case null:
                    break;

                case <= 0:
                    view.IntervalInSeconds = null;
                    changed = true;
                    break;

                // Only positive values reach this case, because null and non-positive values were
                // handled by the cases above.
                case var seconds when seconds < globalSeconds:
                    Log($"Settings migration: view '{view.Name}' polls every {seconds}s, below the effective minimum of {globalSeconds}s. Raising it to {globalSeconds}s.", logger);
                    view.IntervalInSeconds = globalSeconds;
                    changed = true;
                    break;
            }
        }

        return changed;
    }

    /// <summary>
    /// Imports the legacy 'Settings.json' when it exists; otherwise only raises the schema
    /// version to 3.0.1.
    /// </summary>
    static async Task<MigrationResult> MigrateFrom300To301Async(WebApplication app, SettingsRoot settingsRoot, ILogger? logger)
    {
        // Any version the table does not accept for the legacy step passes through untouched, with
        // neither flag set.
        if (!SettingsSchemaConversionVersions.IsAcceptedMigrationVersion(settingsRoot.Version))
        {
            return MigrationResult.NoChanges;
        }

        var filePath = Path.Combine(app.Environment.ContentRootPath, LegacySettingsFileName);

        // With no legacy file only the version advances, and LegacyMigrationSucceeded stays false
        // so the raw-JSON carry steps still run.
        if (!File.Exists(filePath))
        {
            settingsRoot.Version = "3.0.1";
            return new MigrationResult(UpdatedSettings: true, LegacyMigrationSucceeded: false);
        }

        // A verbatim working copy is kept before the import starts.
        TakeLegacySettingsWorkingCopy(filePath, logger);

        Log("Settings migration: importing legacy 'Settings.json'.", logger);

        // If reading, deserializing or converting throws, the working copy stays behind,
        // Settings.json keeps its name and nothing is saved.
        string legacyJson = await File.ReadAllTextAsync(filePath);
        var legacyModel = LegacySettingsJson.Deserialize(legacyJson);

        legacyModel.ConvertToNewSchema(settingsRoot, logger);

        Log($"Settings migration: imported {settingsRoot.Settings.Monitoring.NonEventViews.Count} Non-Event view(s) " +
            $"and {settingsRoot.Settings.Monitoring.AckNackViews.Count} ACK/NAK view(s) from schema {legacyModel.Version}.", logger);

        return new MigrationResult(UpdatedSettings: true, LegacyMigrationSucceeded: true);
    }

    /// <summary>
    /// A schema-3.0.1 file needs no conversion to reach 9.0.0: only the version changes.
    /// </summary>
    static bool MigrateFrom301To900(SettingsRoot settingsRoot, ILogger? logger)
    {
        if (settingsRoot.Version != "3.0.1")
        {
            return false;
        }

        settingsRoot.Version = "9.0.0";
        Log("Settings migration: schema version raised from 3.0.1 to 9.0.0.", logger);
        return true;
    }

    [RequiresUnreferencedCode("This method uses reflection to serialize and deserialize settings files, which may not be compatible with all .NET native AOT scenarios.")]
    static bool MigrateFrom900To901(SettingsRoot settingsRoot, string appSettingsJson, bool legacyMigrationSucceeded, ILogger? logger)
    {
        if (settingsRoot.Version != "9.0.0")
        {
            return false;
        }

        // After a legacy import the bound views came from the legacy file, so pairing them with
        // the raw JSON by position would match unrelated elements.
        if (!legacyMigrationSucceeded)
        {
            CarryMessageTypesIntoLists(settingsRoot, appSettingsJson, logger);
        }

        settingsRoot.Version = "9.0.1";
        Log("Settings migration: schema version raised from 9.0.0 to 9.0.1.", logger);
        return true;
    }

    /// <summary>
    /// A schema-9.0.0 file carries the 'MatchingEvents' chain configuration under the singular
    /// <see cref="ExpectedEvent.MessageType"/> property, but the settings model reads a
    /// list under <see cref="ExpectedEvent.MessageTypes"/>. Each singular value found in the
    /// raw file is carried into the list of the matching 'ExpectedEvent' of the bound model.
    /// <para/>
    /// Reading the raw file keeps the element index stable even when a carried value is not a
    /// string, so the carried name always lands in the matching 'ExpectedEvent' of the bound
    /// model.
    /// </summary>
    [RequiresUnreferencedCode("Makes use of JSON deserialization which is not compatible with the usage of trimming.")]
    static void CarryMessageTypesIntoLists(SettingsRoot settingsRoot, string appSettingsJson, ILogger? logger)
    {
        // Raw elements and bound objects are paired purely by position, so the method proceeds
        // only where counts match at each level.
        var ackNackViews = settingsRoot.Settings.Monitoring.AckNackViews;

        using var document = JsonDocument.Parse(appSettingsJson);
        // Any missing level, or a views node that is not an array, leaves the bound model exactly
        // as bound.
        if (!TryGetChild(document.RootElement, "Settings", out var settings)
            || !TryGetChild(settings, nameof(Gallerel.Agent.NonEvents.Settings.Monitoring), out var monitoring)
            || !TryGetChild(monitoring, nameof(Monitoring.AckNackViews), out var ackNackViewElements)
            || ackNackViewElements.ValueKind != JsonValueKind.Array)
        {
            return;
        }

        // Example: the raw file holds 3 views but 2 were bound; nothing is carried for any view,
        // since positions could pair the wrong views.
        if (ackNackViewElements.GetArrayLength() != ackNackViews.Count)
        {
            Log($"Settings migration: the settings file holds {ackNackViewElements.GetArrayLength()} ACK/NAK view(s) but {ackNackViews.Count} were bound, so no 'MessageType' could be carried into the new 'MessageTypes' list.", logger);
            return;
        }

        var carried = 0;
        // Starts at -1 and is incremented first, so the index stays aligned with the array even
        // when a view is skipped with continue.
        var viewIndex = -1;

        foreach (var ackNackViewElement in ackNackViewElements.EnumerateArray())
        {
            viewIndex++;

            var ackNackView = ackNackViews[viewIndex];
            var expectedEvents = ackNackView.MatchingEvents;

            // The same positional check one level down: a view whose steps are missing or differ
            // in count is skipped while the other views are still processed.
            if (expectedEvents is null
                || !TryGetChild(ackNackViewElement, nameof(AckNackView.MatchingEvents), out var expectedEventElements)
                || expectedEventElements.ValueKind != JsonValueKind.Array
                || expectedEventElements.GetArrayLength() != expectedEvents.Count)
            {
                Log($"Settings migration: ACK/NAK view '{ackNackView.Name}' (#{viewIndex}) has no '{nameof(AckNackView.MatchingEvents)}' array " +
                    $"lining up with the {expectedEvents?.Count ?? 0} chain step(s) bound from it, so no 'MessageType' could be carried into the new 'MessageTypes' list.", logger);
                continue;
            }

            var expectedIndex = -1;

            foreach (var expectedEventElement in expectedEventElements.EnumerateArray())
            {
                expectedIndex++;

                var expectedEvent = expectedEvents[expectedIndex];

                // A step that already has entries in MessageTypes is left alone, so a file already
                // using the list never gains duplicates; an absent or null MessageType has nothing
                // to carry.
                if (expectedEvent.MessageTypes.Count > 0
                    || !expectedEventElement.TryGetProperty(nameof(ExpectedEvent.MessageType), out var element)
                    || element.ValueKind == JsonValueKind.Null)
                {
                    continue;
                }

                // Numbers, booleans, arrays and objects are reported and skipped; only a JSON
                // string is carried.
                if (element.ValueKind != JsonValueKind.String)
                {
                    Log($"Settings migration: ACK/NAK view '{ackNackView.Name}' (#{viewIndex}) step #{expectedIndex} holds a " +
                        $"'{nameof(ExpectedEvent.MessageType)}' of kind {element.ValueKind} rather than a string, so it could not be carried into the new '{nameof(ExpectedEvent.MessageTypes)}' list.", logger);
                    continue;
                }

                // Each carried value becomes the single entry of that step's list.
                expectedEvent.MessageTypes.Add(new ExpectedMessageType { Name = element.GetString() });
                carried++;
            }
        }

        if (carried > 0)
        {
            Log($"Settings migration: carried {carried} ACK/NAK 'Message Type' value(s) into the new 'Message Types' list.", logger);
        }
    }

    /// <summary>
    /// Carries the long-running-query settings of a 9.0.1 file into
    /// 'Settings.Monitoring.AgentPerformance'.
    /// </summary>
    static bool MigrateFrom901To902(SettingsRoot settingsRoot, string appSettingsJson, bool legacyMigrationSucceeded, ILogger? logger)
    {
        if (settingsRoot.Version != "9.0.1")
        {
            return false;
        }

        if (!legacyMigrationSucceeded)
        {
            // The values are read from the raw JSON because they sat directly under 'Settings' in
            // a 9.0.1 file.
            CarryLongRunningQuerySettings(settingsRoot.Settings.Monitoring.AgentPerformance, appSettingsJson, logger);
        }

        settingsRoot.Version = "9.0.2";
        Log("Settings migration: schema version raised from 9.0.1 to 9.0.2.", logger);
        return true;
    }

    /// <summary>
    /// Nothing changed the settings model between these two versions, so a 9.0.2 file is
    /// 9.3.0 unchanged: only the version differs. The step still has to exist — without it
    /// the chain stops here and the agent would refuse to start.
    /// </summary>
    static bool MigrateFrom902To930(SettingsRoot settingsRoot, ILogger? logger)
    {
        if (settingsRoot.Version != "9.0.2")
        {
            return false;
        }

        settingsRoot.Version = "9.3.0";
        Log("Settings migration: schema version raised from 9.0.2 to 9.3.0.", logger);
        return true;
    }

    /// <summary>
    /// The long-running-query warning settings moved from 'Settings' into
    /// 'Settings.Monitoring.AgentPerformance', alongside the counters it gates.
    /// </summary>
    [RequiresUnreferencedCode("Makes use of JSON deserialization which is not compatible with the usage of trimming.")]
    static void CarryLongRunningQuerySettings(Settings.AgentPerformance agentPerformance, string appSettingsJson, ILogger? logger)
    {
        using var document = JsonDocument.Parse(appSettingsJson);

        // An absent child keeps the model's built-in default; only a present value of the
        // right kind is carried.
        if (!TryGetChild(document.RootElement, "Settings", out var settings))
        {
            return;
        }

        // Only JSON true or false is taken; a string such as "true" is reported and the model
        // default stays.
        if (TryGetChild(settings, "LongRunningQueryWarningEnabled", out var enabled))
        {
            if (enabled.ValueKind is JsonValueKind.True or JsonValueKind.False)
            {
                agentPerformance.LongRunningQueryWarningEnabled = enabled.GetBoolean();
            }
            else
            {
                Log($"Settings migration: 'Settings.LongRunningQueryWarningEnabled' holds a value of kind {enabled.ValueKind} " +
                    "rather than a boolean, so it was not carried to 'Settings.Monitoring.AgentPerformance'.", logger);
            }
        }

        if (TryGetChild(settings, "LongRunningQueryDurationWarning", out var warning))
        {
            // TryGetInt32 rejects fractions and values outside the Int32 range. Example: 30 is
            // carried; 30.5 or 1e12 is reported and ignored.
            if (warning.ValueKind == JsonValueKind.Number && warning.TryGetInt32(out var seconds))
            {
                agentPerformance.LongRunningQueryDurationWarning = seconds;
            }
            else
            {
                Log("Settings migration: 'Settings.LongRunningQueryDurationWarning' holds a value that is not a whole number, " +
                    "so it was not carried to 'Settings.Monitoring.AgentPerformance'.", logger);
            }
        }
    }

    /// <summary>
    /// TryGetProperty throws on elements that are not objects, so this guard makes a node of the
    /// wrong kind read as absent instead of failing.
    /// </summary>
    static bool TryGetChild(JsonElement element, string propertyName, out JsonElement value)
    {
        value = default;
        return element.ValueKind == JsonValueKind.Object && element.TryGetProperty(propertyName, out value);
    }

    /// <summary>
    /// Only the validation service's boolean result is used here, to decide the log line and the
    /// save flag.
    /// </summary>
    static bool EnsureDistinctConfigurationIds(SettingsRoot settingsRoot, ILogger? logger)
    {
        var changed = new SettingsValidationService().FixDuplicateConfigurationIds(settingsRoot);

        if (changed)
        {
            Log("Settings migration: duplicate configuration ids replaced so every view and interval is distinct.", logger);
        }

        return changed;
    }

    static async Task SaveAppSettings(WebApplication app, SettingsRoot settingsRoot)
    {
        // Unlike the entry point this resolves the logger with GetRequiredService, so a missing
        // registration throws here.
        var logger = app.Services.GetRequiredService<ILogger<Program>>();
        logger.LogDebug("Saving updated settings file.");

        // The scope is disposed as soon as the file is saved.
        var serviceScopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();

        // Written through the same protected-settings service that GetAppSettings reads from
        // first.
        using (var scope = serviceScopeFactory.CreateScope())
        {
            var settingsProtectionService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            await settingsProtectionService.SaveAsync(settingsRoot);
        }

        Log("Settings schema updated and saved.", logger);

        // Reloading lets configuration built from the file pick up the saved values; when
        // Configuration is not an IConfigurationRoot no reload happens.
        if (app.Configuration is IConfigurationRoot configurationRoot)
        {
            logger.LogDebug("Reloading configuration to reflect the updated settings file.");
            configurationRoot.Reload();
        }
    }

    /// <summary>
    /// Copies the legacy settings file verbatim to its working copy before the import starts.
    /// </summary>
    public static void TakeLegacySettingsWorkingCopy(string legacySettingsFilePath, ILogger? logger = null)
    {
        // Returns quietly when there is no legacy file to copy.
        if (!File.Exists(legacySettingsFilePath))
        {
            return;
        }

        // The working copy goes next to the legacy file; overwrite replaces a copy left by an
        // earlier run that did not finish.
        var workingCopyPath = Path.Combine(Path.GetDirectoryName(legacySettingsFilePath) ?? string.Empty, LegacyWorkingCopyFileName);
        File.Copy(legacySettingsFilePath, workingCopyPath, overwrite: true);

        Log($"Settings migration: '{LegacySettingsFileName}' copied to '{LegacyWorkingCopyFileName}' before import.", logger);
    }

    /// <summary>
    /// Retires <c>Settings.json</c> after a successful import by renaming it to its backup
    /// name, and deletes the working copy.
    /// </summary>
    public static void RetireLegacySettingsFile(string contentRootPath, ILogger? logger = null)
    {
        var legacySettingsFilePath = Path.Combine(contentRootPath, LegacySettingsFileName);
        if (!File.Exists(legacySettingsFilePath))
        {
            return;
        }

        // Overwriting replaces any older backup, so only the most recently imported legacy file is
        // kept.
        File.Move(legacySettingsFilePath, Path.Combine(contentRootPath, LegacyBackupFileName), overwrite: true);

        Log($"Settings migration: '{LegacySettingsFileName}' kept as '{LegacyBackupFileName}' after a successful import. It holds the legacy secrets as the legacy agent wrote them — remove it once the migrated configuration has been verified.", logger);

        // The working copy is deleted only after the rename; if the run stops in between, the copy
        // remains and is reported as a leftover on a later start.
        var workingCopyPath = Path.Combine(contentRootPath, LegacyWorkingCopyFileName);
        if (File.Exists(workingCopyPath))
        {
            File.Delete(workingCopyPath);
        }
    }

    /// <summary>
    /// Handles a working copy left over on a run that did not import anything: when the
    /// legacy file is still present and the settings are past the legacy import, the
    /// retirement is finished; otherwise the leftover is only reported.
    /// </summary>
    static void ReconcileLegacySettingsFiles(SettingsRoot settingsRoot, string contentRootPath, ILogger? logger)
    {
        // Without a working copy there is nothing to reconcile.
        var workingCopyExists = File.Exists(Path.Combine(contentRootPath, LegacyWorkingCopyFileName));
        if (!workingCopyExists)
        {
            return;
        }

        // Example: a working copy plus Settings.json with a version past the import means the
        // rename never happened, so retirement is finished; a working copy alone, or a version not
        // past the import, is only reported.
        var legacyFileRestored = File.Exists(Path.Combine(contentRootPath, LegacySettingsFileName)) && SettingsSchemaConversionVersions.IsPastLegacyImport(settingsRoot.Version);

        if (legacyFileRestored)
        {
            Log($"Settings migration: an earlier run imported '{LegacySettingsFileName}' but did not finish retiring it. Finishing now.", logger);
            RetireLegacySettingsFile(contentRootPath, logger);
        }
        else
        {
            Log($"Settings migration: '{LegacyWorkingCopyFileName}' is left over from an import that did not complete. It is a verbatim copy of the legacy file and may hold unprotected secrets — remove it once it is no longer needed.", logger);
        }
    }

    /// <summary>
    /// Every message goes to the console, so it shows even when no logger was resolved; with a
    /// logger it is logged as information, or as a warning when an exception is passed.
    /// </summary>
    static void Log(string message, ILogger? logger, Exception? exception = null)
    {
        Console.WriteLine(message);

        if (exception is not null)
        {
            Console.WriteLine(exception);

            if (logger is not null)
            {
                logger.LogWarning(exception, "{Message}", message);
            }
        }
        else if (logger is not null)
        {
            logger.LogInformation("{Message}", message);
        }
    }

    /// <summary>
    /// UpdatedSettings feeds the save decision; LegacyMigrationSucceeded chooses retirement over
    /// reconciliation and switches off the raw-JSON carry steps.
    /// </summary>
    readonly record struct MigrationResult(bool UpdatedSettings, bool LegacyMigrationSucceeded)
    {
        public static MigrationResult NoChanges => new(false, false);
    }

    /// <summary>
    /// Keeps the raw text alongside the model so later steps can read values the model does not
    /// bind.
    /// </summary>
    readonly record struct AppSettingsDocument(SettingsRoot SettingsRoot, string Json);
}
