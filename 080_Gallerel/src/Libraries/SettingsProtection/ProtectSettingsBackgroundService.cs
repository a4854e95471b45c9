/*
 * Keeps the settings file in protected form by polling it. Each pass waits ten seconds, opens a
 * fresh DI scope, reads and parses the file into SettingsRoot, and splits it into the per-section
 * models the save service expects. It asks ISaveProtectedSettingsService what those sections would
 * serialize to. Only when that text differs from a normalized copy of the file does it save them,
 * which rewrites the file. Any failure within a pass is logged and the next pass runs as usual.
 */
using System.Text.Json;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.SettingsProtection;

public class ProtectSettingsBackgroundService(ILogger<ProtectSettingsBackgroundService> logger,
    IServiceProvider serviceProvider,
    IWebHostEnvironment host)
    : BackgroundService
{
    private readonly ILogger<ProtectSettingsBackgroundService> _logger = logger;
    private readonly IServiceProvider _serviceProvider = serviceProvider;
    private readonly IWebHostEnvironment _host = host;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The wait sits outside the try, so when stoppingToken fires, the cancellation
            // exception ends ExecuteAsync instead of being logged as a failed pass.
            await Task.Delay(10000,
                stoppingToken); // Recheck every 10 seconds, will not overwrite with the same settings

            // A new scope per pass is needed because the save service is registered as scoped;
            // disposing it at the end of each iteration releases what the pass resolved.
            using var scope = _serviceProvider.CreateScope();
            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

                var contents =
                    await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, SettingFileName.Value)); // Don't use ConfgurationBuilder, it's already populated by the Decryption services
                var storedSetting = JsonSerializer.Deserialize<SettingsRoot>(contents,
                    SettingsJsonSerializerOptions.JsonSerializerOptions);
                // Round-tripping through the same serializer options normalizes formatting, so the
                // comparison below reacts to content rather than whitespace or layout.
                var serializedStoredSetting = JsonSerializer.Serialize(storedSetting,
                    SettingsJsonSerializerOptions.JsonSerializerOptions);

                if (storedSetting == null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    // continue moves on to the next wait; the scope is still disposed on the way
                    // out of the iteration.
                    continue;
                }

                var environment = new EnvironmentSettingsModel { Environment = storedSetting.Environment };
                var version = new VersionSettingsModel { Version = storedSetting.Version };
                var connectionStrings =
                    new Gallerel.Agent.Boomi.Settings.ConnectionStringsSettingsModel
                        { ConnectionStrings = storedSetting.ConnectionStrings };
                var allowedHosts = new AllowedHostsSettingsModel { AllowedHosts = storedSetting.AllowedHosts };

                var serialized = saveSettingsService.Serialize(environment, version, storedSetting.SecretManagement,
                    storedSetting.AiDiagnostics, storedSetting.Serilog, connectionStrings, storedSetting.Settings,
                    storedSetting.Relay, allowedHosts);

                // Equal text means the save service would produce exactly what is already stored,
                // so the file is already in its protected form.
                if (serializedStoredSetting != serialized)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");

                    await saveSettingsService.SaveAsync(environment, version, storedSetting.SecretManagement,
                        storedSetting.AiDiagnostics, storedSetting.Serilog, connectionStrings, storedSetting.Settings,
                        storedSetting.Relay, allowedHosts);
                }
                else
                {
                    _logger.LogDebug("Settings already protected, skipping protection.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to protect settings.");
            }
        }
    }
}
