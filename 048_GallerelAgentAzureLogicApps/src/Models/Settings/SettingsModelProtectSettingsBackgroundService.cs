/*
 * Runs for the life of the host and, every ten seconds, rereads Settings.json from the content
 * root, passes its AgentSettings section through the protection service, and writes the file back
 * only when protection changed something. Change is detected by comparing the serialized JSON
 * before and after Protect, since Protect rewrites plain secrets into prefixed protected values
 * and leaves already prefixed ones alone.
 */
using Gallerel.Agent.Core.Abstractions;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings;

/// <summary>
/// Background service to protect sensitive values in the settings.json file.
/// </summary>
public class SettingsModelProtectSettingsBackgroundService : BackgroundService
{
    private readonly Microsoft.Extensions.Logging.ILogger<SettingsModelProtectSettingsBackgroundService> _logger;
    private readonly ISaveSettingsService<SettingsModel> _saveSettingsService;
    private readonly Core.ISettingsProtectionService<SettingsModel> _settingsprotectionservice;
    private readonly Microsoft.AspNetCore.Hosting.IWebHostEnvironment _host;

    public SettingsModelProtectSettingsBackgroundService(Microsoft.Extensions.Logging.ILogger<SettingsModelProtectSettingsBackgroundService> logger, ISaveSettingsService<SettingsModel> saveSettingsService, Core.ISettingsProtectionService<SettingsModel> settingsprotectionservice, Microsoft.AspNetCore.Hosting.IWebHostEnvironment host)
    {
        _logger = logger;
        _saveSettingsService = saveSettingsService;
        _settingsprotectionservice = settingsprotectionservice;
        _host = host;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes first, so the first check runs ten seconds after start; on shutdown
            // the cancellation makes it throw outside the try, which ends the loop.
            await Task.Delay(10000, stoppingToken);

            try
            {
                var settingsJson = await File.ReadAllTextAsync(Path.Combine(_host.ContentRootPath, "Settings.json"));
                var settings = System.Text.Json.JsonSerializer.Deserialize<AgentSettingsModel<SettingsModel, Core.Models.Settings.LogLevelModel>>(settingsJson)!.AgentSettings;

                // Check and protect settings
                var oldSettingsAsJson = System.Text.Json.JsonSerializer.Serialize(settings);

                if (settings is null)
                {
                    _logger.LogError("Settings not found, skipping protection.");
                    continue;
                }

                // Protect changes this same object in place, so the old JSON has to be captured
                // before this call.
                settings = _settingsprotectionservice.Protect(settings);

                var newSettingsAsJson = System.Text.Json.JsonSerializer.Serialize(settings);

                if (oldSettingsAsJson != newSettingsAsJson)
                {
                    _logger.LogDebug("Settings not protected, protecting now.");
                    await _saveSettingsService.SaveAsync(settings, Path.Combine(_host.ContentRootPath, "Settings.json"));
                }
            }
            catch (Exception ex)
            {
                // A missing file, bad JSON or a FailedToProtectException is only logged, and the
                // loop tries again on the next tick.
                _logger.LogError(ex, "Failed to protect settings.");
            }
        }
    }
}
