/*
 * Brings the agent's JSON settings file up to the newest schema at startup.
 * UpdateToSettingsSchemaVersionAsync reads the file from the content root and first repairs the
 * Serilog diagnostics section. It then passes the same SettingsRoot instance through a fixed chain
 * of version steps; each step acts only when Version equals its own source version, edits the root
 * in place, and bumps Version. Because the steps run in ascending order within one call, a 1.0.0
 * file walks through every step to 9.0.0. If any step reports a change, the root is written back
 * through the protected-settings save service and the configuration is reloaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.PickupService;

/// <summary>
/// The version constants below are the exact strings each step compares against, so a Version
/// outside them, including null, matches no step and is left unchanged.
/// </summary>
public static class UpdateSettingsSchema
{
    private const string SchemaVersion100 = "1.0.0";
    private const string SchemaVersion101 = "1.0.1";
    private const string SchemaVersion102 = "1.0.2";
    private const string SchemaVersion103 = "1.0.3";
    private const string SchemaVersion104 = "1.0.4";
    /// <summary>
    /// This is the last version in the chain and the value HighestVersion reports; no step moves a
    /// file beyond it.
    /// </summary>
    private const string SettingsEncryptionVersion = "9.0.0";

    /// <summary>
    /// The highest supported settings schema version. Useful for error messages and version validation.
    /// </summary>
    public static string HighestVersion => SettingsEncryptionVersion;

    #region Main Logic

    /// <summary>
    /// This needs a built WebApplication because it reads app.Services and app.Environment. It
    /// throws when the file is missing or deserializes to null, and in that case nothing is saved.
    /// </summary>
    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        var filePath = Path.Combine(app.Environment.ContentRootPath, SettingFileName.Value);

        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"The settings file '{SettingFileName.Value}' does not exist at path: {filePath}");
        }

        var settingsRaw = await File.ReadAllTextAsync(filePath);
        // Deserialize returns null when the file holds only the JSON literal null; that case is
        // turned into an exception here instead of reaching the steps.
        var settingsRoot = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(settingsRaw) ?? throw new ArgumentNullException("settingsRoot", $"Deserialization of settings file '{filePath}' returned null.");

        // Keep the original file string, it is needed for easier migration of the settings file to the new schema version.
        var rawFile = Newtonsoft.Json.Linq.JObject.Parse(settingsRaw);

        // This runs before the version steps and whatever the Version, so a file that is already
        // current can still be rewritten when its log path does not match this content root.
        bool hasChanges = EnsureDiagnosticsFilePath(settingsRoot, app);

        // The |= operator always evaluates its right side, so every step runs even after an
        // earlier one reported a change. That is what lets one call chain 1.0.0 to 1.0.1 to 1.0.2
        // and onward, because each step sees the Version set by the previous one.
        hasChanges |= UpdateFrom100To101(settingsRoot, rawFile);
        hasChanges |= UpdateFrom101To102(settingsRoot, rawFile);
        hasChanges |= UpdateFrom102To103(settingsRoot);
        hasChanges |= UpdateFrom103To104(settingsRoot);

        // Move to the settings encryption version only after all earlier steps have upgraded the schema to 1.0.4.
        hasChanges |= UpdateFrom104To900(settingsRoot);

        // With no change, the file is not rewritten and configuration is not reloaded, so a
        // startup on a current file costs only the read.
        if (hasChanges)
        {
            var logger = app.Services.GetRequiredService<ILogger<Program>>();
            logger.LogDebug("Saving updated settings file");

            var factory = app.Services.GetRequiredService<IServiceScopeFactory>();
            // The save service is resolved from a fresh scope, which allows it to be registered as
            // scoped; the scope is disposed once the save completes.
            using (var scope = factory.CreateScope())
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
                await saveSettingsService.SaveAsync(settingsRoot);
            }

            // Reload makes the running configuration pick up the saved file; it is skipped when
            // Configuration does not implement IConfigurationRoot.
            if (app.Configuration is IConfigurationRoot configurationRoot)
            {
                configurationRoot.Reload();
            }
        }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Validates and updates the diagnostics file path in the settings root.
    /// Returns true if an update was made, false otherwise.
    /// </summary>
    /// <param name="settingsRoot">The settings root to be modified.</param>
    /// <param name="app">The web application, used for resolving app folder path.</param>
    private static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
        // The logger is resolved before the try so the catch block can still log with it.
        var logger = app.Services.GetRequiredService<ILogger<Program>>();

        // Any exception inside is logged and reported as no change, so migration continues. Edits
        // already made to settingsRoot before the throw stay in place and are saved if a later
        // step reports a change.
        try
        {
            var hasChanges = false;
            // The target is always ContentRootPath/DiagnosticsFiles/diagnostic.log.json.
            var newDiagnosticsPath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", "diagnostic.log.json");

            // Each missing level of Serilog, then LogLevel, is created in order, so the member
            // accesses below never meet null.
            if (settingsRoot.Serilog == null)
            {
                settingsRoot.Serilog = new();
                hasChanges = true;
                logger.LogDebug("Serilog settings were null, initializing new SerilogSettingsModel.");
            }

            if (settingsRoot.Serilog.LogLevel == null)
            {
                settingsRoot.Serilog.LogLevel = new();
                hasChanges = true;
                logger.LogDebug("Serilog LogLevel settings were null, initializing new LogLevel.");
            }

            if (settingsRoot.Serilog.LogLevel.MinimumLevel == null)
            {
                // These defaults apply only when the whole MinimumLevel block is absent: Error
                // overall and Error for the Gallerel source.
                settingsRoot.Serilog.LogLevel.MinimumLevel = new()
                {
                    Default = "Error",
                    Override = new Dictionary<string, string>
                    {
                        {
                            "Gallerel", "Error"
                        }
                    }
                };
                hasChanges = true;
                logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
            }

            if (settingsRoot.Serilog.LogLevel.Enrich == null)
            {
                settingsRoot.Serilog.LogLevel.Enrich = new List<string>
                {
                    "FromLogContext",
                    "WithThreadId"
                };
                hasChanges = true;
                logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
            }

            // This picks the first sink whose Name is exactly File (case-sensitive); a null
            // WriteTo yields null here.
            var fileSink = settingsRoot.Serilog.LogLevel.WriteTo?.FirstOrDefault(wt => wt.Name == "File");

            // When no File sink with a path exists, the whole WriteTo list is replaced, so any
            // other sinks it held are dropped and only the File and Console defaults remain.
            if (fileSink == null || fileSink.Args == null || !fileSink.Args.TryGetValue("path", out var diagnosticsFilePath))
            {
                // If File sink is missing or doesn't have the required path argument, add it.
                settingsRoot.Serilog.LogLevel.WriteTo =
                [
                    new WriteTo
                    {
                        // The fileSizeLimitBytes value 52428800 equals 50 × 1024 × 1024; together
                        // with rollOnFileSizeLimit and retainedFileCountLimit 5, the file sink
                        // rolls at that size and keeps five files.
                        Name = "File",
                        Args = new Dictionary<string, string>
                        {
                            { "fileSizeLimitBytes", "52428800" },
                            { "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
                            { "path", newDiagnosticsPath },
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

                // The new File sink is fetched again so the path check below works on the list
                // just built.
                fileSink = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");
                hasChanges = true;
                logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
            }


            // The out variable from TryGetValue is not definitely assigned when the condition
            // short-circuited, so the path is read again. For a freshly built sink it already
            // equals the target.
            diagnosticsFilePath = fileSink.Args["path"];

            // The comparison ignores case, so a stored path that differs only in letter case is
            // kept and not counted as a change.
            if (!string.Equals(diagnosticsFilePath, newDiagnosticsPath, System.StringComparison.OrdinalIgnoreCase))
            {
                fileSink.Args["path"] = newDiagnosticsPath;
                hasChanges = true;
                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", diagnosticsFilePath, newDiagnosticsPath);
            }

            return hasChanges;
        }
        catch (System.Exception ex)
        {
            logger.LogError(ex, "Failed to update diagnostics file path. Migration will continue.");
            return false;
        }
    }

    /// <summary>
    /// Moving from 1.0.0 to 1.0.1 needs no data change; only Version is bumped.
    /// </summary>
    private static bool UpdateFrom100To101(SettingsRoot settingsRoot, Newtonsoft.Json.Linq.JObject jObject)
    {
        if (settingsRoot.Version != SchemaVersion100)
        {
            return false;
        }

        settingsRoot.Version = SchemaVersion101;
        return true;
    }

    public static bool UpdateFrom101To102(SettingsRoot settingsRoot, Newtonsoft.Json.Linq.JObject jObject)
    {
        // For 1.0.1 files, this creates every null container on the way to the log source lists
        // and replaces null list entries with new objects, so later code can dereference each
        // entry and its registrations without checks.
        if (settingsRoot.Version == SchemaVersion101)
        {
            if (settingsRoot.Settings == null)
            {
                settingsRoot.Settings = new();
            }

            if (settingsRoot.Settings.Logging == null)
            {
                settingsRoot.Settings.Logging = new();
            }

            if (settingsRoot.Settings.Logging.BlobContainers == null)
            {
                settingsRoot.Settings.Logging.BlobContainers = new();
            }
            else
            {
                // Ensure AppRegistration is initialized
                for (var i = 0; i < settingsRoot.Settings.Logging.BlobContainers.Count; i++)
                {
                    // Example: a list of [null, an entry whose AppRegistration is null] becomes
                    // two entries that each have an empty AppRegistration.
                    if (settingsRoot.Settings.Logging.BlobContainers[i] == null)
                    {
                        settingsRoot.Settings.Logging.BlobContainers[i] = new();
                    }

                    var blobContainer = settingsRoot.Settings.Logging.BlobContainers[i];

                    if (blobContainer.AppRegistration == null)
                    {
                        blobContainer.AppRegistration = new();
                    }
                }
            }

            // Same logic for Service Bus Queues
            if (settingsRoot.Settings.Logging.ServiceBusQueues == null)
            {
                settingsRoot.Settings.Logging.ServiceBusQueues = new();
            }
            else
            {
                for (var i = 0; i < settingsRoot.Settings.Logging.ServiceBusQueues.Count; i++)
                {
                    if (settingsRoot.Settings.Logging.ServiceBusQueues[i] == null)
                    {
                        settingsRoot.Settings.Logging.ServiceBusQueues[i] = new();
                    }

                    var serviceBusQueue = settingsRoot.Settings.Logging.ServiceBusQueues[i];

                    if (serviceBusQueue.AppRegistration == null)
                    {
                        serviceBusQueue.AppRegistration = new();
                    }
                }
            }

            // Same logic for Event Hubs
            if (settingsRoot.Settings.Logging.EventHubs == null)
            {
                settingsRoot.Settings.Logging.EventHubs = new();
            }
            else
            {
                for (var i = 0; i < settingsRoot.Settings.Logging.EventHubs.Count; i++)
                {
                    if (settingsRoot.Settings.Logging.EventHubs[i] == null)
                    {
                        settingsRoot.Settings.Logging.EventHubs[i] = new();
                    }

                    var eventHub = settingsRoot.Settings.Logging.EventHubs[i];

                    if (eventHub.AppRegistration == null)
                    {
                        eventHub.AppRegistration = new();
                    }

                    // Event hubs carry a second registration for their storage account, filled the
                    // same way.
                    if (eventHub.StorageAppRegistration == null)
                    {
                        eventHub.StorageAppRegistration = new();
                    }
                }
            }

            // Version moves to 1.0.2 whether or not anything above had to be created.
            settingsRoot.Version = SchemaVersion102;
            return true;
        }
        return false;
    }

    public static bool UpdateFrom102To103(SettingsRoot settingsRoot)
    {
        if (settingsRoot.Version != SchemaVersion102)
        {
            return false;
        }

        // Set default value for ConsumerGroup if it is null or empty.
        if (settingsRoot.Settings?.Logging?.EventHubs != null)
        {
            foreach (var eventHub in settingsRoot.Settings.Logging.EventHubs)
            {
                // Null, empty and whitespace-only consumer groups become $Default; any other value
                // is left alone.
                if (string.IsNullOrWhiteSpace(eventHub.ConsumerGroup))
                {
                    eventHub.ConsumerGroup = "$Default";
                }
            }
        }

        // This is reached even when Settings, Logging or EventHubs is null, so such files still
        // move to 1.0.3.
        settingsRoot.Version = SchemaVersion103;
        return true;
    }

    public static bool UpdateFrom103To104(SettingsRoot settingsRoot)
    {
        if (settingsRoot.Version != SchemaVersion103)
        {
            return false;
        }

        if (settingsRoot.Settings?.Logging?.Files != null)
        {
            foreach (var config in settingsRoot.Settings.Logging.Files)
            {
                // Values below 1 are raised, but not to the same floor: a threshold of 0 MB
                // becomes 1, while a quiet period of 0 or -3 seconds becomes 5.
                if (config.LargeFileThresholdMegabytes < 1)
                {
                    config.LargeFileThresholdMegabytes = 1;
                }

                if (config.LargeFileQuietPeriodSeconds < 1)
                {
                    config.LargeFileQuietPeriodSeconds = 5;
                }
            }
        }

        settingsRoot.Version = SchemaVersion104;
        return true;
    }

    private static bool UpdateFrom104To900(SettingsRoot settingsRoot)
    {
        // As the last step, a 1.0.4 file is relabelled 9.0.0 with no data change; this also counts
        // as a change and triggers the save.
        if (settingsRoot.Version != SchemaVersion104)
        {
            return false;
        }

        settingsRoot.Version = SettingsEncryptionVersion;
        return true;
    }

    #endregion
}
