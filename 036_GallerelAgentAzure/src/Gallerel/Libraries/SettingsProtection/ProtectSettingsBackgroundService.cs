/*
 * Every 10 seconds, reads the settings file from the content root and deserializes it into a
 * SettingsRoot. It then compares the file's content with what ISaveProtectedSettingsService
 * serializes for the same settings, and calls the service's SaveAsync only when the two differ.
 * Each cycle opens its own DI scope, so the save service is resolved and disposed per check.
 * Failures are logged, and the loop moves on to the next cycle.
 */
using Microsoft.AspNetCore.Hosting;

using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.Settings;

using System.IO;

namespace Gallerel.Libraries.SettingsProtection;

public class ProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger;
    /// <summary>
    /// Root provider, used only to open a fresh scope each cycle so the scoped save service can be
    /// resolved and released per check.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IWebHostEnvironment _host;

    public ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger, IServiceProvider serviceProvider, IWebHostEnvironment host)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _host = host;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The wait comes before every check, so the first check runs 10 seconds after start.
            // The delay sits outside the try, so cancellation during the wait throws out of the
            // method and ends the loop.
            await Task.Delay(10000, stoppingToken);

            using var scope = _serviceProvider.CreateScope();
            try
            {
                var saveSettingsService = scope.ServiceProvider
                    .GetRequiredService<ISaveProtectedSettingsService>();

                // A missing or unreadable file throws into the catch below, so the check simply
                // retries on the next cycle.
                var fileContent = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value));
                string content = fileContent;

                var settings = System.Text.Json.JsonSerializer.Deserialize<SettingsRoot>(content, SettingsJsonSerializerOptions.JsonSerializerOptions);
                // Re-serializing with the same options gives a normalized baseline, so the file's
                // own whitespace or layout does not count as a difference in the comparison below.
                var initialJsonString = System.Text.Json.JsonSerializer.Serialize(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);

                if (settings is null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                var environmentSettingsModel = new EnvironmentSettingsModel { Environment = settings.Environment };
                var versionSettingsModel = new VersionSettingsModel { Version = settings.Version };
                var connectionStringsParsed = new ConnectionStringsSettingsModel { ConnectionStrings = settings.ConnectionStrings };
                var allowedHosts = new AllowedHostsSettingsModel { AllowedHosts = settings.AllowedHosts };

                string jsonString = saveSettingsService.Serialize(environmentSettingsModel, versionSettingsModel, settings.SecretManagement, settings.AiDiagnostics, settings.Serilog, connectionStringsParsed, settings.Settings, settings.Relay, allowedHosts);

                // A mismatch between the baseline and the service's serialized output triggers a
                // save. Equal strings mean nothing is written, so the file is rewritten only when
                // its content would change.
                if (initialJsonString != jsonString)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");
                    await saveSettingsService.SaveAsync(environmentSettingsModel, versionSettingsModel, settings.SecretManagement, settings.AiDiagnostics, settings.Serilog, connectionStringsParsed, settings.Settings, settings.Relay, allowedHosts);
                    continue;
                }
                else
                {
                    _logger.LogDebug("Settings already protected, skipping protection.");
                    continue;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a bad JSON parse or a failed save, is logged, and the
                // service keeps running.
                _logger.LogError(ex, "Failed to protect settings.");
                continue;
            }
        }
    }
}
