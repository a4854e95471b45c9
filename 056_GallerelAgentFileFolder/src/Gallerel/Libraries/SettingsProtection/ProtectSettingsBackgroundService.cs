/*
 * Runs a loop that waits first and then, in a fresh DI scope, reads appsettings.json as a
 * SettingsRoot. It serializes that object twice, once as it is and once through
 * ISaveProtectedSettingsService.Serialize, and saves only when the two texts differ. The first
 * check therefore comes 10 seconds after start. Exceptions inside a pass are logged and the loop
 * goes on.
 */
using System.Text.Json;

using Gallerel.Agent.FileFolder.Settings;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Every 10 seconds reads appsettings.json and, when protecting its secrets would change it,
/// saves it protected.
/// </summary>
public class ProtectSettingsBackgroundService(
    ILogger<ProtectSettingsBackgroundService> logger,
    IServiceScopeFactory serviceScopeFactory,
    IWebHostEnvironment host) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay is outside the try, so cancellation here throws out of the loop and ends
            // ExecuteAsync instead of being logged.
            await Task.Delay(10000, stoppingToken);
            using var scope = serviceScopeFactory.CreateScope();
            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
                var content = await File.ReadAllTextAsync(Path.Combine(host.ContentRootPath, SettingFileName.Value), stoppingToken);
                var settings = JsonSerializer.Deserialize<SettingsRoot>(content, SettingsJsonSerializerOptions.JsonSerializerOptions);
                if (settings == null)
                {
                    logger.LogError("Settings not found, skipping protection.");
                    // Continue skips straight to the next delay, leaving the file untouched.
                    continue;
                }

                // The file is re-serialized with the same options instead of being compared as
                // read, so differences in formatting or casing alone never trigger a save.
                var input = JsonSerializer.Serialize(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);
                // The scalar settings are wrapped in their section models so that each section is
                // passed to Serialize the same way as the object sections.
                var output = saveSettingsService.Serialize(
                    new EnvironmentSettingsModel { Environment = settings.Environment },
                    new VersionSettingsModel { Version = settings.Version },
                    settings.SecretManagement,
                    settings.AiDiagnostics,
                    settings.Serilog,
                    new UseLazyLoadingSettingsModel { UseLazyLoading = settings.UseLazyLoading },
                    new ConnectionStringsSettingsModel { ConnectionStrings = settings.ConnectionStrings },
                    settings.Settings,
                    settings.Relay,
                    new AllowedHostsSettingsModel { AllowedHosts = settings.AllowedHosts });
                // This is an ordinal string comparison, so any change Serialize makes, not only to
                // a protected value, causes a save.
                if (input != output)
                {
                    logger.LogDebug("Settings not protected, protecting now.");
                    await saveSettingsService.SaveAsync(settings);
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to protect settings.");
            }
        }
    }
}
