/*
 * Runs a loop that, every ten seconds until the host stops, rereads the settings file under the
 * content root and rebuilds its sections through the scoped save service. It writes the file back
 * only when that service's serialization differs from a plain reserialization of what was read.
 * Each pass opens its own DI scope so the scoped save service can be resolved from this long-lived
 * service. Any failure inside a pass is logged and the loop carries on.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SecretManagement.Configuration;

namespace Gallerel.Libraries.SettingsProtection;

public class ProtectSettingsBackgroundService : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger;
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
        // When the token is cancelled during the delay, Task.Delay throws outside the try block,
        // so stopping the host usually leaves the loop through that exception rather than through
        // this condition.
        while (!stoppingToken.IsCancellationRequested)
        {
            // Read appsettings.json and protect settings
            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);

            // The scope is disposed at the end of every iteration, including after continue, so
            // scoped services live for one pass only.
            using var scope = _serviceProvider.CreateScope();

            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                var json = await System.IO.File.ReadAllTextAsync(System.IO.Path.Combine(_host.ContentRootPath, SettingFileName.Value));

                var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions);

                // Reserializing the parsed object means the comparison below is between two
                // serializer outputs rather than against the file's own layout.
                var originalJson = JsonSerializer.Serialize(settingsRoot, SettingsJsonSerializerOptions.JsonSerializerOptions);

                // A file holding the JSON literal null lands here and is retried on the next pass;
                // an empty or malformed file throws instead and reaches the catch.
                if (settingsRoot == null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                // This reads the current from file, ensures it is up-to-date before saving,
                // so no loss of protected settings (configuration can have been changed elsewhere.)
                EnvironmentSettingsModel environmentSettingsModel = new() { Environment = settingsRoot.Environment };
                // Environment, Version and AllowedHosts are plain strings in SettingsRoot, so they
                // are wrapped in the model types the save service takes.
                VersionSettingsModel versionSettingsModel = new VersionSettingsModel { Version = settingsRoot.Version };
                var allowedHostsSettingsModel = new AllowedHostsSettingsModel() { AllowedHosts = settingsRoot.AllowedHosts };

                var newJson = saveSettingsService.Serialize(
                    environmentSettingsModel,
                    versionSettingsModel,
                    settingsRoot.SecretManagement,
                    settingsRoot.AiDiagnostics,
                    settingsRoot.Serilog,
                    settingsRoot.Settings,
                    settingsRoot.Relay,
                    allowedHostsSettingsModel);

                // Different text is taken as settings that still need protecting; equal text skips
                // the write.
                if (originalJson != newJson)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");

                    await saveSettingsService.SaveAsync(
                        environmentSettingsModel,
                        versionSettingsModel,
                        settingsRoot.SecretManagement,
                        settingsRoot.AiDiagnostics,
                        settingsRoot.Serilog,
                        settingsRoot.Settings,
                        settingsRoot.Relay,
                        allowedHostsSettingsModel);
                }
                else
                {
                    _logger.LogDebug("Settings already protected, skipping protection.");
                }
            }
            catch (Exception ex)
            {
                // Catching here keeps the loop alive, and the next attempt follows after the usual
                // ten-second delay.
                _logger.LogError(ex, "Failed to protect settings.");
            }
        }
    }
}
