using System.Text.Json;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Every ten seconds reads the settings file and, when a value in it is not yet protected,
/// saves it again through the protection service so the file holds only encrypted secrets.
/// </summary>
public class ProtectSettingsBackgroundService(
    ILogger<ProtectSettingsBackgroundService> logger,
    IServiceProvider serviceProvider,
    IWebHostEnvironment host) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(TimeSpan.FromSeconds(10), stoppingToken);

            using var scope = serviceProvider.CreateScope();
            try
            {
                var saveSettingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
                var settings = JsonSerializer.Deserialize<SettingsRoot>(await File.ReadAllTextAsync(Path.Combine(host.ContentRootPath, SettingFileName.Value), stoppingToken), SettingsJsonSerializerOptions.JsonSerializerOptions);
                if (settings == null)
                {
                    logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                var existing = JsonSerializer.Serialize(settings, SettingsJsonSerializerOptions.JsonSerializerOptions);
                if (existing != saveSettingsService.Serialize(settings))
                {
                    logger.LogDebug("Settings not protected, protecting now.");
                    await saveSettingsService.SaveAsync(settings);
                }
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                logger.LogError(exception, "Failed to protect settings.");
            }
        }
    }
}
