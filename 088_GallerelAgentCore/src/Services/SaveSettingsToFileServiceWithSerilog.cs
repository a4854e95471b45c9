/*
 * Writes an agent's settings to a JSON file with a generated Serilog logging section beside them,
 * so the saved file configures both the agent and its logging. SaveAsync wraps both in
 * AgentSettingsModel, serializes them indented, and writes the file while holding a mutex.
 */
using Microsoft.AspNetCore.Hosting;

using Gallerel.Agent.Core.Abstractions;
using Gallerel.Agent.Core.Models.Settings;

using System.Text.Encodings.Web;
using System.Text.Json;

namespace Gallerel.Agent.Core.Services;

/// <summary>
/// Saves the Settings to a file in JSON format.
/// </summary>
/// <typeparam name="T"></typeparam>
public sealed class SaveSettingsToFileServiceWithSerilog<T> : ISaveSettingsService<T> where T : SettingsModelBase
{
    private readonly IWebHostEnvironment _webHostEnvironment;
    /// <summary>
    /// The relaxed encoder leaves characters such as non-ASCII letters and HTML-sensitive symbols
    /// unescaped in the file.
    /// </summary>
    private JsonSerializerOptions _jsonSerializerOptions = new JsonSerializerOptions { WriteIndented = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

    public SaveSettingsToFileServiceWithSerilog(IWebHostEnvironment webHostEnvironment)
    {
        _webHostEnvironment = webHostEnvironment;
    }
    public Task SaveAsync(T settingsModel, string path)
    {
        var agentSettingsModel = new AgentSettingsModel<T, LogLevelModel>()
        {
            AgentSettings = settingsModel,
            Logging = LoggingFactory(settingsModel)
        };

        // Serialize the whole thing, including the logging settings.
        var jsonString = JsonSerializer.Serialize(agentSettingsModel, _jsonSerializerOptions);

        try
        {
            // WaitOne and ReleaseMutex run on the same thread because the body is synchronous,
            // which a Mutex requires.
            mutex.WaitOne();
            File.WriteAllText(path, jsonString);
        }
        catch (Exception)
        {
            throw;
        }
        finally
        {
            mutex.ReleaseMutex();
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Only the Gallerel override depends on the settings: Debug true gives "Debug", otherwise
    /// "Error", with the default level fixed at "Error". The file sink writes
    /// DiagnosticsFiles\diagnostic.log.json under the content root, keeps 5 files and rolls at
    /// 52428800 bytes (50 × 1024 × 1024, i.e. 50 MiB).
    /// </summary>
    private Logging<LogLevelModel> LoggingFactory(T agentSettings)
    {
        // Added SETTING for debug level logging.
        var logLevel = new Logging<LogLevelModel>
        {
            LogLevel = new LogLevelModel
            {
                MinimumLevel = new Minimumlevel { Default = "Error", Override = new Override { Gallerel = agentSettings.Debug ? "Debug" : "Error" } },
                Enrich = new[] { "FromLogContext", "WithThreadId" },
                WriteTo = new[] { new Writeto { Name = "File", Args = new FileArgs { path = Path.Combine(this._webHostEnvironment.ContentRootPath, "DiagnosticsFiles\\diagnostic.log.json"), formatter = "Serilog.Formatting.Json.JsonFormatter, Serilog", retainedFileCountLimit = 5, fileSizeLimitBytes = 52428800, rollOnFileSizeLimit = true } }, new Writeto { Name = "Console", Args = new ConsoleArgs { theme = "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console", outputTemplate = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" } } }
            }
        };

        return logLevel;
    }

    /// <summary>
    /// As a static field of a generic class, one mutex exists per closed type T; its random GUID
    /// name means no other process shares it.
    /// </summary>
    private static Mutex mutex = new(false, Guid.NewGuid().ToString());
}
